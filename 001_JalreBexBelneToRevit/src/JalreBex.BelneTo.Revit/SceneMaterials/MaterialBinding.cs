/*
 * Holds one material's settings (name, identifier, diffuse colour, opacity, texture scale and
 * offset, JSON data, substitution and material keys) and turns them into a scene material when
 * asked. The constructor fixes the exporter, identifier and name and sets opacity and both texture
 * scales to 1; the other values are filled in afterwards through the setter methods. ApplyToScene
 * reads these values once, so it must run after the setters. It looks up a diffuse map through the
 * exporter's attributes, creates a material on the given scene, copies name, colour, transparency
 * and identifier onto it, and keeps that material so Material() returns it afterwards.
 */
using DalnoRo.Framework.Gallelia;
using SceneExport;


using DalnoRo.Framework.MathLib;

using System.Runtime.CompilerServices;


namespace SceneMaterials
{
    internal class MaterialBinding
    {
        /// <summary>
        /// ApplyToScene copies this identifier onto the created material through SetObjectGUID.
        /// </summary>
        private long guid;

        internal long GUID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
			get { return guid; }
            [MethodImpl(MethodImplOptions.NoInlining)]
			set { guid = value; }
        }

        private string name;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal string Name()
        {
            return name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetName(string value)
        {
            name = value;
        }

        /// <summary>
        /// ApplyToScene reads attributes from its own exporter argument, not from this stored
        /// exporter.
        /// </summary>
        private SceneExporter exporter;

        [MethodImpl(MethodImplOptions.NoInlining)]
		private SceneExporter Exporter()
        {
            return exporter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		private void SetExporter(SceneExporter value)
        {
            exporter = value;
        }

        private Color3 diffuseColor;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal Color3 DiffuseColor()
        {
            return diffuseColor;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetDiffuseColor(Color3 value)
        {
            diffuseColor = value;
        }

        /// <summary>
        /// ApplyToScene looks this key up in the exporter's attribute table to find the diffuse map
        /// path.
        /// </summary>
        private string materialKey;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal string MaterialKey()
        {
            return materialKey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetMaterialKey(string value)
        {
            materialKey = value;
        }

        /// <summary>
        /// ApplyToScene stores this as transparency 1 minus opacity, so the default of 1 gives
        /// transparency 0, and 0.25 gives 0.75.
        /// </summary>
        private float opacity;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float Opacity()
        {
            return opacity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetOpacity(float value)
        {
            opacity = value;
        }

        /// <summary>
        /// Null until ApplyToScene runs. Each call replaces it with a newly created scene material.
        /// </summary>
        private C3DMaterial material;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal C3DMaterial Material()
        {
            return material;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetMaterial(C3DMaterial value)
        {
            material = value;
        }

        private float textureScaleX;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float TextureScaleX()
        {
            return textureScaleX;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetTextureScaleX(float value)
        {
            textureScaleX = value;
        }

        private float textureScaleY;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float TextureScaleY()
        {
            return textureScaleY;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetTextureScaleY(float value)
        {
            textureScaleY = value;
        }

        /// <summary>
        /// Without a setter call, both offsets stay at the float default of 0.
        /// </summary>
        private float textureOffsetX;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float TextureOffsetX()
        {
            return textureOffsetX;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetTextureOffsetX(float value)
        {
            textureOffsetX = value;
        }

        private float textureOffsetY;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float TextureOffsetY()
        {
            return textureOffsetY;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetTextureOffsetY(float value)
        {
            textureOffsetY = value;
        }

        private string jsonData;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal string JsonData()
        {
            return jsonData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetJsonData(string value)
        {
            jsonData = value;
        }

        private string substitutionKey;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal string SubstitutionKey()
        {
            return substitutionKey;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSubstitutionKey(string value)
        {
            substitutionKey = value;
        }

        /// <summary>
        /// These defaults mean a binding with no further setup gives a fully opaque material with
        /// unit texture scale.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public MaterialBinding(SceneExporter exporter, long guid, string name)
        {
            SetExporter(exporter);
            GUID = guid;
            SetName(name);
            SetOpacity(1f);
            SetTextureScaleX(1f);
            SetTextureScaleY(1f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void ApplyToScene(SceneExporter exporter,
            C3DScene scene)
        {
            string diffuseMap;
            // The null check runs first, so a null key never reaches the lookup. A null or missing
            // key leaves diffuseMap empty, and no map is attached below.
            if (MaterialKey() == null || !exporter.GetAttributes().TryGetValue(MaterialKey(), out diffuseMap))
                diffuseMap = string.Empty;

            // A new material is created on every call, so calling this twice adds two materials to
            // the scene.
            SetMaterial(scene.CreateMaterial());
            Material().SetName(Name());
            // Colour and transparency are written to channel 0.
            Material().SetDiffuseColor(0u, DiffuseColor().Red, DiffuseColor().Green, DiffuseColor().Blue);
            Material().SetTransparencyFactor(0u, 1f - Opacity());
            Material().SetObjectGUID(GUID);

            // The JSON data is copied only when it is not exactly the empty string.
            if (JsonData() != string.Empty)
            {
                Material().SetJsonData(JsonData());
            }

            if (SubstitutionKey() != string.Empty)
            {
                Material().SetSubstitutionKey(SubstitutionKey());
            }

            // A map is attached only when the attribute lookup returned a non-empty value.
            if (diffuseMap != string.Empty)
            {
                Material().SetDiffuseMaps(diffuseMap, 0);
            }
        }
    }
}
