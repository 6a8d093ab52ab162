using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace DalnoRo.Framework.Gallelia
{
    /// <summary>
    /// Options for Save. m_embedTextures stays false until SetEmbeddedCustomData is called.
    /// </summary>
    public class CSceneExportOptions
    {
        [Flags]
        public enum SceneExportFlags
        {
            None = 0
        }

        internal SceneExportFlags m_flags;

        internal bool m_embedTextures;

        public CSceneExportOptions(SceneExportFlags p_flags)
        {
            m_flags = p_flags;
        }

        // Embeds the texture files in the saved scene instead of referencing them by path.
        public void SetEmbeddedCustomData([MarshalAs(UnmanagedType.U1)] bool p_embedded)
        {
            m_embedTextures = p_embedded;
        }
    }

    public static class Library
    {
        public static void Initialize()
        {
            NativeMethods.Library_Initialize();
        }

        // Frees the scenes still alive.
        public static void Shutdown()
        {
            NativeMethods.Library_Shutdown();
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
            return NativeMethods.C3DScene_SaveFbx(p_scene.getNative(), m_scenePath, p_options.m_embedTextures);
        }

        // FNV-1a hash of the full scene path.
        public uint GetFileGUID()
        {
            // Each UTF-16 char is XORed in whole, not byte by byte, and the uint product wraps. A
            // relative path is hashed as its full path, so the result depends on the current
            // directory.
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

        // The viewer's port when the settings hold none (-1); the viewer stand-in listens there too.
        public const int DefaultPort = 7870;

        // The viewer connection, kept from one synch to the next until CleanUp.
        private static TcpClient s_client;

        private static StreamReader s_reader;

        private static int s_port;

        // Synch protocol over TCP on 127.0.0.1: each request is one ASCII line of blank-separated fields (a GUID list is
        // its count followed by the GUIDs), answered by one line "<SenderError as a number> <value>".
        //   BEGIN <sessionId> <fileGuid> <reset 0|1> <guids> <otherGuids> <collapseMode> <apiVersion> <useFullUV 0|1>
        //         value: the status (3 = full export required)
        //   SYNCH <weld 0|1> <optimize 0|1> <GUIDs to delete> <length>, followed by <length> bytes: the scene as FBX 7.4 ASCII text
        //         value: the objects received
        //   END   value: 0
        // viewerPort is the viewer's port (-1: DefaultPort).
        public SenderError BeginSynch(long sessionId, uint fileGuid, bool reset, ref long[] guids, ref long[] otherGuids, int collapseMode, uint apiVersion, ref int status, int viewerPort, bool useFullUV)
        {
            // Any value not above 0, not only -1, selects DefaultPort.
            int port = viewerPort > 0 ? viewerPort : DefaultPort;
            // The cached connection is dropped when the port changed or the viewer closed it. A
            // socket that is readable with nothing to read has seen the peer close. Note that &&
            // binds tighter than ||.
            if (s_client != null && (s_port != port || s_client.Client.Poll(0, SelectMode.SelectRead) && s_client.Available == 0))
                CleanUp();
            if (s_client == null)
            {
                try
                {
                    s_client = new TcpClient();
                    // 120000 ms is two minutes. A read that waits longer fails, and Request
                    // reports it as Timeout.
                    s_client.ReceiveTimeout = 120000;
                    s_client.Connect(IPAddress.Loopback, port);
                    // One reader serves the whole connection because it buffers. A fresh reader
                    // per request could lose bytes the previous one had already read ahead.
                    s_reader = new StreamReader(s_client.GetStream(), Encoding.ASCII);
                    // The port is recorded only after a successful connect.
                    s_port = port;
                }
                catch (SocketException)
                {
                    CleanUp();
                    return SenderError.NotConnected;
                }
            }
            return Request(string.Join(" ", "BEGIN", sessionId, fileGuid, reset ? 1 : 0, List(guids), List(otherGuids), collapseMode, apiVersion, useFullUV ? 1 : 0), null, out status);
        }

        public SenderError EndSynch()
        {
            int value;
            return s_client == null ? SenderError.NotConnected : Request("END", null, out value);
        }

        // 1 when the viewer took the scene, -1 when not.
        public unsafe int Synch(C3DScene scene, bool weld, bool optimize, long[] toDeleteGUIDs)
        {
            if (s_client == null)
                return -1;
            // Welding optimises the scene before it is written, so the sent text already reflects
            // it.
            if (weld)
                scene.DoOptimisation();
            int length = 0;
            // Textures are not embedded in the text sent to the viewer.
            sbyte* text = NativeMethods.C3DScene_WriteFbx(scene.getNative(), m_scenePath, false, &length);
            byte[] fbx = new byte[length];
            // The native buffer is copied before FreeFbxText and is not read afterwards. A length
            // of 0 gives an empty array.
            Marshal.Copy((IntPtr)text, fbx, 0, length);
            NativeMethods.FreeFbxText(text);
            int received;
            return Request(string.Join(" ", "SYNCH", weld ? 1 : 0, optimize ? 1 : 0, List(toDeleteGUIDs), length), fbx, out received) == SenderError.None ? 1 : -1;
        }

        private static string List(long[] values)
        {
            // Writes the count, then the values: [5, 7] gives "2 5 7", and an empty array gives
            // "0". A null array throws.
            return values.Length + (values.Length > 0 ? " " + string.Join(" ", values) : "");
        }

        private static SenderError Request(string line, byte[] data, out int value)
        {
            // Assigned first so the out value is 0 on every failure path.
            value = 0;
            try
            {
                NetworkStream stream = s_client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
                stream.Write(bytes, 0, bytes.Length);
                if (data != null)
                    stream.Write(data, 0, data.Length);
                // A closed connection becomes an IOException, so it takes the same path as a
                // broken socket and ends as NotConnected.
                string[] answer = (s_reader.ReadLine() ?? throw new IOException("The viewer closed the connection")).Split(' ');
                value = int.Parse(answer[1]);
                return (SenderError)int.Parse(answer[0]);
            }
            catch (IOException e)
            {
                // The next BeginSynch then connects anew.
                CleanUp();
                return (e.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut ? SenderError.Timeout : SenderError.NotConnected;
            }
        }

        public void Dispose()
        {
            // Only the path is cleared. The shared viewer connection stays open until CleanUp.
            m_scenePath = null;
        }

        // Drops the cached viewer connection so that the next synch reconnects.
        public static void CleanUp()
        {
            s_client?.Close();
            s_client = null;
            s_reader = null;
        }
    }
}
