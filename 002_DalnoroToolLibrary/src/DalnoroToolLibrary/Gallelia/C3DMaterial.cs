/*
 * Wraps a native material made by C3DScene.CreateMaterial. Its setters for name, diffuse colour,
 * maps, transparency, guid, JSON and substitution key each forward the raw handle to
 * NativeMethods. The wrapper has no ownership flag and no Dispose. Faces refer to the material by
 * the integer that GetMaterialID returns.
 */
namespace DalnoRo.Framework.Gallelia
{
    public class C3DMaterial
    {
        private unsafe gallelia.C3DMaterial* m_native;

        internal unsafe C3DMaterial(gallelia.C3DMaterial* p_material)
        {
            m_native = p_material;
        }

        public unsafe void SetName(string p_name)
        {
            NativeMethods.C3DMaterial_SetName(m_native, p_name);
        }

        public unsafe void SetDiffuseColor(uint p_channel, float p_red, float p_green, float p_blue)
        {
            NativeMethods.C3DMaterial_SetDiffuseColor(m_native, p_channel, p_red, p_green, p_blue);
        }

        // 0 is opaque, 1 fully transparent (the add-in passes 1 - alpha).
        public unsafe void SetTransparencyFactor(uint p_channel, float p_factor)
        {
            NativeMethods.C3DMaterial_SetTransparencyFactor(m_native, p_channel, p_factor);
        }

        public unsafe void SetObjectGUID(long p_guid)
        {
            NativeMethods.C3DMaterial_SetObjectGUID(m_native, p_guid);
        }

        public unsafe void SetJsonData(string p_json)
        {
            NativeMethods.C3DMaterial_SetJsonData(m_native, p_json);
        }

        public unsafe void SetSubstitutionKey(string p_key)
        {
            NativeMethods.C3DMaterial_SetSubstitutionKey(m_native, p_key);
        }

        /// <summary>
        /// p_index selects which diffuse map entry receives the path.
        /// </summary>
        public unsafe void SetDiffuseMaps(string p_path, int p_index)
        {
            NativeMethods.C3DMaterial_SetDiffuseMaps(m_native, p_path, p_index);
        }

        // The id that faces give to use this material (0: no material).
        public unsafe int GetMaterialID()
        {
            return NativeMethods.C3DMaterial_GetMaterialID(m_native);
        }
    }
}
