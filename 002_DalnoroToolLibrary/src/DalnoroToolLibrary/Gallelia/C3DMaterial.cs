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
            Module1.gxa(m_native, p_name);
        }

        public unsafe void SetDiffuseColor(uint p_channel, float p_red, float p_green, float p_blue)
        {
            Module1.gxb(m_native, p_channel, p_red, p_green, p_blue);
        }

        // 0 is opaque, 1 fully transparent (the add-in passes 1 - alpha).
        public unsafe void SetTransparencyFactor(uint p_channel, float p_factor)
        {
            Module1.gxc(m_native, p_channel, p_factor);
        }

        public unsafe void SetObjectGUID(long p_guid)
        {
            Module1.gxd(m_native, p_guid);
        }

        public unsafe void SetJsonData(string p_json)
        {
            Module1.gxe(m_native, p_json);
        }

        public unsafe void SetSubstitutionKey(string p_key)
        {
            Module1.gxf(m_native, p_key);
        }

        public unsafe void SetDiffuseMaps(string p_path, int p_index)
        {
            Module1.gxg(m_native, p_path, p_index);
        }

        // The id that faces give to use this material (0: no material).
        public unsafe int GetMaterialID()
        {
            return Module1.gxh(m_native);
        }
    }
}
