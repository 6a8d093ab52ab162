/*
 * Keeps per-document state in one shared instance, keyed by each document's PathName: a set of
 * element ids, a set of removed element ids and a copy of a bounding box. Element ids are set in
 * two steps. A SetElementIds call with a non-null set only stages it. A later call with null
 * stores the staged set for the document it is given, or an empty set if nothing was staged.
 * Lookups for unknown paths return false or a new empty set. RemoveDocument clears element ids and
 * the bounding box but keeps removed ids.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitDocumentCache
{
    internal class DocumentCache
    {
        private static DocumentCache SingletonInstance;

        private Dictionary<string, HashSet<long>> ElementIds = new Dictionary<string, HashSet<long>>();

        /// <summary>
        /// Staged set held until the next SetElementIds call with null. It belongs to no document,
        /// so it is stored under whichever document that call passes.
        /// </summary>
        private HashSet<long> pendingElementIds;

        private Dictionary<string, HashSet<long>> RemovedElementIds = new Dictionary<string, HashSet<long>>();

        private Dictionary<string, BoundingBoxXYZ> BoundingBoxes = new Dictionary<string, BoundingBoxXYZ>();

        protected DocumentCache()
        {
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        internal static DocumentCache GetInstance()
        {
            if (SingletonInstance == null)
            {
                SingletonInstance = new DocumentCache();
            }
            return SingletonInstance;
        }

        internal void SetElementIds(Document doc, HashSet<long> elementIds)
        {
            if (elementIds != null)
            {
                pendingElementIds = elementIds;
                return;
            }
            // Removing first lets the following Add replace an entry, since Dictionary.Add throws
            // when the key already exists.
            ElementIds.Remove(doc.PathName);
            if (pendingElementIds != null)
            {
                ElementIds.Add(doc.PathName, pendingElementIds);
                pendingElementIds = null;
            }
            else
            {
                ElementIds.Add(doc.PathName, new HashSet<long>());
            }
        }

        internal bool ContainsElement(Document doc, long elementId)
        {
            HashSet<long> value = null;
            if (ElementIds.TryGetValue(doc.PathName, out value))
            {
                if (value != null && value.Contains(elementId))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        internal HashSet<long> GetElementIds(Document doc)
        {
            HashSet<long> value = null;
            if (ElementIds.TryGetValue(doc.PathName, out value))
            {
                return value;
            }
            return new HashSet<long>();
        }

        internal void SetRemovedElementIds(Document doc, HashSet<long> elementIds)
        {
            RemovedElementIds.Remove(doc.PathName);
            // The stored set may be null; ContainsRemovedElement checks for that, but
            // GetRemovedElementIds would return the null.
            RemovedElementIds.Add(doc.PathName, elementIds);
        }

        internal HashSet<long> GetRemovedElementIds(Document doc)
        {
            HashSet<long> value = null;
            if (RemovedElementIds.TryGetValue(doc.PathName, out value))
            {
                return value;
            }
            return new HashSet<long>();
        }

        internal bool ContainsRemovedElement(Document doc, long elementId)
        {
            HashSet<long> value = null;
            RemovedElementIds.TryGetValue(doc.PathName, out value);
            if (value != null && value.Contains(elementId))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the cached box for the document was replaced or cleared.
        /// </summary>
        internal bool UpdateBoundingBox(Document doc, BoundingBoxXYZ bbox)
        {
            BoundingBoxXYZ value = null;
            bool found = BoundingBoxes.TryGetValue(doc.PathName, out value);
            if (bbox != null)
            {
                // A stored box whose Min, Max and Transform match within tolerance counts as
                // unchanged, so nothing is written.
                if (found && value != null && value.Max.IsAlmostEqualTo(bbox.Max) && value.Min.IsAlmostEqualTo(bbox.Min) && value.Transform.AlmostEqual(bbox.Transform))
                {
                    return false;
                }
                BoundingBoxes.Remove(doc.PathName);
                // Builds a copy so later changes to the caller's box do not alter the cached one.
                value = new BoundingBoxXYZ();
                value.Transform = new Transform(bbox.Transform);
                value.Min = new XYZ(bbox.Min.X, bbox.Min.Y, bbox.Min.Z);
                value.Max = new XYZ(bbox.Max.X, bbox.Max.Y, bbox.Max.Z);
                BoundingBoxes.Add(doc.PathName, value);
                return true;
            }
            // A null bbox clears the stored box and reports a change only if one was there.
            if (found)
            {
                BoundingBoxes.Remove(doc.PathName);
                return true;
            }
            return false;
        }

        internal void RemoveDocument(Document doc)
        {
            ElementIds.Remove(doc.PathName);
            BoundingBoxes.Remove(doc.PathName);
        }
    }
}
