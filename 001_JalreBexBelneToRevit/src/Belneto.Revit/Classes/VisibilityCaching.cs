using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitDocumentCache
{
    internal class DocumentCache
    {
        private static DocumentCache SingletonInstance;

        private Dictionary<string, HashSet<long>> HiddenCategories = new Dictionary<string, HashSet<long>>();

        private HashSet<long> _hiddenCategories;

        private Dictionary<string, HashSet<long>> VisibleViews = new Dictionary<string, HashSet<long>>();

        private Dictionary<string, BoundingBoxXYZ> BoundingBoxes = new Dictionary<string, BoundingBoxXYZ>();

        protected DocumentCache()
        {
        }

        internal static DocumentCache GetInstance()
        {
            if (SingletonInstance == null)
            {
                SingletonInstance = new DocumentCache();
            }
            return SingletonInstance;
        }

        internal void SetElementIds(Document doc, HashSet<long> categories)
        {
            if (categories != null)
            {
                _hiddenCategories = categories;
                return;
            }
            HiddenCategories.Remove(doc.PathName);
            if (_hiddenCategories != null)
            {
                HiddenCategories.Add(doc.PathName, _hiddenCategories);
                _hiddenCategories = null;
            }
            else
            {
                HiddenCategories.Add(doc.PathName, new HashSet<long>());
            }
        }

        internal bool ContainsElement(Document doc, long categoryId)
        {
            HashSet<long> value = null;
            if (HiddenCategories.TryGetValue(doc.PathName, out value))
            {
                if (value != null && value.Contains(categoryId))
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
            if (HiddenCategories.TryGetValue(doc.PathName, out value))
            {
                return value;
            }
            return new HashSet<long>();
        }

        internal void SetOtherElementIds(Document doc, HashSet<long> categories)
        {
            VisibleViews.Remove(doc.PathName);
            VisibleViews.Add(doc.PathName, categories);
        }

        internal HashSet<long> GetOtherElementIds(Document doc)
        {
            HashSet<long> value = null;
            if (VisibleViews.TryGetValue(doc.PathName, out value))
            {
                return value;
            }
            return new HashSet<long>();
        }

        internal bool ContainsOtherElement(Document doc, long viewId)
        {
            HashSet<long> value = null;
            VisibleViews.TryGetValue(doc.PathName, out value);
            if (value != null && value.Contains(viewId))
            {
                return true;
            }
            return false;
        }

        internal bool UpdateBoundingBox(Document doc, BoundingBoxXYZ bbox)
        {
            BoundingBoxXYZ value = null;
            bool found = BoundingBoxes.TryGetValue(doc.PathName, out value);
            if (bbox != null)
            {
                if (found && value != null && value.Max.IsAlmostEqualTo(bbox.Max) && value.Min.IsAlmostEqualTo(bbox.Min) && value.Transform.AlmostEqual(bbox.Transform))
                {
                    return false;
                }
                BoundingBoxes.Remove(doc.PathName);
                value = new BoundingBoxXYZ();
                value.Transform = new Transform(bbox.Transform);
                value.Min = new XYZ(bbox.Min.X, bbox.Min.Y, bbox.Min.Z);
                value.Max = new XYZ(bbox.Max.X, bbox.Max.Y, bbox.Max.Z);
                BoundingBoxes.Add(doc.PathName, value);
                return true;
            }
            if (found)
            {
                BoundingBoxes.Remove(doc.PathName);
                return true;
            }
            return false;
        }

        internal void RemoveDocument(Document doc)
        {
            HiddenCategories.Remove(doc.PathName);
            BoundingBoxes.Remove(doc.PathName);
        }
    }
}
