/*
 * Packs an entity kind and ids into 64-bit keys and keeps a two-way index between element ids and
 * keys. Pack puts the element id in bits 32-63, the kind in 27-31 and a source object id in 16-26,
 * the fields that the Is...Key tests and PackWithFlags read; Register fills both dictionaries that
 * GetValuesFor and GetIndexOf query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalnoRo.Framework.Gallelia;
using System.Windows.Forms;
using System.Security.Cryptography;


namespace PackedKeys
{
    internal partial class PackedKeyIndex
    {
        internal static PackedKeyIndex Current;

        // The kind sits in bits 27-31 of a key.
        internal enum EntityKind { DOCUMENT, Mesh, Material, Camera, Element, Link, Light, Rpc, Group, CubeGroup, Project, Instance }

        /// <summary>
        /// Element id to all keys registered for it; each set is created on its first Register.
        /// </summary>
        private Dictionary<int, HashSet<long>> keysByElement = new Dictionary<int, HashSet<long>>();
        /// <summary>
        /// Key back to the first element id it was registered under.
        /// </summary>
        private Dictionary<long, int> elementByKey = new Dictionary<long, int>();

        protected PackedKeyIndex()
        {
            
        }

        private static PackedKeyIndex singleton;

        /// <summary>
        /// Lazily builds one shared index, separate from the Current field.
        /// </summary>
        internal static PackedKeyIndex GetInstance()
        {
            if (singleton == null)
            {
                singleton = new PackedKeyIndex();
            }
            return singleton;
        }

        internal bool IsElementOrInstanceKey(long key)
        {
            int kind = (int)((key >> 27) & 31);
            return kind == (int)EntityKind.Element || kind == (int)EntityKind.Instance;
        }

        internal bool IsLightKey(long key)
        {
            return (int)((key >> 27) & 31) == (int)EntityKind.Light;
        }

        internal bool IsElementKey(long key)
        {
            return (int)((key >> 27) & 31) == (int)EntityKind.Element;
        }

        internal void Register(int elementId, long key)
        {
            HashSet<long> set;
            if (!keysByElement.TryGetValue(elementId, out set))
            {
                set = new HashSet<long>();
                keysByElement.Add(elementId, set);
            }
            set.Add(key);
            // A key seen again keeps its first element id here, even when it is registered under
            // another element.
            if (!elementByKey.ContainsKey(key))
            {
                elementByKey.Add(key, elementId);
            }
        }

        internal HashSet<long> GetValuesFor(int elementId)
        {
            HashSet<long> result;
            // Returns the stored set itself, so changes by callers reach the index; an unknown id
            // gets a new empty set that is not stored.
            if (!keysByElement.TryGetValue(elementId, out result))
            {
                result = new HashSet<long>();
            }
            return result;
        }

        internal int GetIndexOf(long key)
        {
            int result;
            if (elementByKey.TryGetValue(key, out result))
            {
                return result;
            }
            // Unregistered keys yield 0.
            return 0;
        }

        internal long Pack(EntityKind type, int elementId, int sourceObjectId)
        {
            // Example: Pack(Element, 7, 3) gives 7 << 5 | 4 = 228, then << 11 | 3 = 466947, then
            // << 16 = 30601838592; shifting that right by 27 and masking with 31 returns 4.
            return (((((long)elementId) & 0xFFFFFFFF) << 5 | (int)type & 31) << 11 | ((long)sourceObjectId) & 0x7FF) << 16;
        }

        private static long HashText(string txt)
        {
            long hashValue = 0;
            // Null or empty text yields 0; otherwise the UTF-16 bytes are hashed with SHA-256 and
            // the 8-byte words at offsets 0, 8 and 24 are XORed.
            if (!IsEmptyString(txt))
            {
                byte[] data = System.Text.Encoding.Unicode.GetBytes(txt);
                using (SHA256 sha = new SHA256CryptoServiceProvider())
                {
                    byte[] dataHashed = sha.ComputeHash(data);
                    long index1 = BitConverter.ToInt64(dataHashed, 0);
                    long index2 = BitConverter.ToInt64(dataHashed, 8);
                    long index4 = BitConverter.ToInt64(dataHashed, 24);
                    hashValue = index1 ^ index2 ^ index4;
                }
            }
            return hashValue;
        }

        internal List<long> ToPackedKeys(List<int> docId)
        {
            List<long> l = new List<long>(docId.Count);
            foreach (int document in docId)
            {
                l.Add(Pack(EntityKind.DOCUMENT, document, 0));
            }
            return l;
        }

        internal long PackId(int elementId)
        {
            return Pack(EntityKind.DOCUMENT, elementId, 0);
        }

        internal long PackWithFlags(EntityKind type, long fatherId, long elementId, int elementIndex)
        {
            // Keeps the high 32 bits of fatherId as the element field and bits 16-26 of elementId
            // as the source field, and puts elementIndex in the low 16 bits that Pack leaves zero.
            return ((((fatherId >> 32) & 0xFFFFFFFF) << 5 | (int)type & 31) << 27 | (elementId & 0x7FF0000)) | (((long)elementIndex) & 0xFFFF);
        }

        internal static bool IsCurrentNull()
        {
            return Current == null;
        }

        internal static PackedKeyIndex GetCurrent()
        {
            return Current;
        }

        internal static bool IsEmptyString(object value)
        {
            // A non-string argument makes the cast throw.
            return string.IsNullOrEmpty((string)value);
        }
    }
}
