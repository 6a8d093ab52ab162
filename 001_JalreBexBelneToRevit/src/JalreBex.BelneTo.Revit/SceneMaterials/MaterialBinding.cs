using DalnoRo.Framework.Gallelia;
using SceneExport;


using DalnoRo.Framework.MathLib;

using System.Runtime.CompilerServices;


namespace SceneMaterials
{
    internal class MaterialBinding
    {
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

        private float transparency;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float Transparency()
        {
            return transparency;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetTransparency(float value)
        {
            transparency = value;
        }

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

        private float intensity;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float Intensity()
        {
            return intensity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetIntensity(float value)
        {
            intensity = value;
        }

        private float roughness;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float Roughness()
        {
            return roughness;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetRoughness(float value)
        {
            roughness = value;
        }

        private float density;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float Density()
        {
            return density;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetDensity(float value)
        {
            density = value;
        }

        private float glossiness;

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal float Glossiness()
        {
            return glossiness;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetGlossiness(float value)
        {
            glossiness = value;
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

        [MethodImpl(MethodImplOptions.NoInlining)]
		public MaterialBinding(SceneExporter exporter, long guid, string name)
        {
            SetExporter(exporter);
            GUID = guid;
            SetName(name);
            SetTransparency(1f);
            SetIntensity(1f);
            SetRoughness(1f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
		internal void ApplyToScene(SceneExporter exporter,
            C3DScene scene)
        {
            string diffuseMap;
            if (MaterialKey() == null || !exporter.GetAttributes().TryGetValue(MaterialKey(), out diffuseMap))
                diffuseMap = string.Empty;

            SetMaterial(scene.CreateMaterial());
            Material().SetName(Name());
            Material().SetDiffuseColor(0u, DiffuseColor().Red, DiffuseColor().Green, DiffuseColor().Blue);
            Material().SetTransparencyFactor(0u, 1f - Transparency());
            Material().SetObjectGUID(GUID);

            if (JsonData() != string.Empty)
            {
                Material().SetJsonData(JsonData());
            }

            if (SubstitutionKey() != string.Empty)
            {
                Material().SetSubstitutionKey(SubstitutionKey());
            }

            if (diffuseMap != string.Empty)
            {
                Material().SetDiffuseMaps(diffuseMap, 0);
            }
        }
    }
}
