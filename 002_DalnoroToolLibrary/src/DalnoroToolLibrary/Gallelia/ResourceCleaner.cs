using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DalnoRo.Framework.Gallelia
{
    public class CSceneExportOptions
    {
        [Flags]
        public enum SceneExportFlags
        {
            None = 0
        }

        internal SceneExportFlags m_flags;

        internal bool m_embeddedCustomData;

        public CSceneExportOptions(SceneExportFlags p_flags)
        {
            m_flags = p_flags;
        }

        // Embeds the texture files in the saved scene instead of referencing them by path.
        public void SetEmbeddedCustomData([MarshalAs(UnmanagedType.U1)] bool p_embedded)
        {
            m_embeddedCustomData = p_embedded;
        }
    }

    public static class Library
    {
        public static void Initialize()
        {
            Module1.gaa();
        }

        // Frees the scenes still alive.
        public static void Shutdown()
        {
            Module1.gab();
        }
    }

    // Writes a scene to its file (FBX 7.4 ASCII) and sends it to a running viewer (synch).
    public class ResourceCleaner
    {
        public enum SenderError
        {
            None,
            Cancel,
            Busy,
            Timeout,
            Unknown,
            NotAvailable,
            NotConnected,
            Starting,
            Invalid
        }

        private string m_scenePath;

        public ResourceCleaner(string p_scenePath)
        {
            m_scenePath = p_scenePath;
        }

        // 1 when written, -1 when the file cannot be written.
        public unsafe int Save(C3DScene p_scene, CSceneExportOptions p_options)
        {
            return Module1.gso(p_scene.getNative(), m_scenePath, p_options.m_embeddedCustomData);
        }

        // FNV-1a hash of the full scene path.
        public uint GetFileGUID()
        {
            uint hash = 2166136261u;
            foreach (char c in Path.GetFullPath(m_scenePath))
                hash = (hash ^ c) * 16777619u;
            return hash;
        }

        // The "textures" folder beside the scene file.
        public string GetTMTexturePath()
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(m_scenePath)), "textures");
        }

        // synch side: issue 6
        public SenderError BeginSynch(long sessionId, uint fileGuid, bool reset, ref long[] guids, ref long[] otherGuids, int collapseMode, uint apiVersion, ref int status, int option, bool flag)
        {
            throw new NotImplementedException();
        }

        // synch side: issue 6
        public SenderError EndSynch()
        {
            throw new NotImplementedException();
        }

        // synch side: issue 6
        public int Synch(C3DScene scene, bool weld, bool optimize, long[] toDeleteGUIDs)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            m_scenePath = null;
        }

        // Drops the cached viewer connection so that the next synch reconnects.
        public static void CleanUp()
        {
            // synch side: issue 6
        }
    }
}
