/*
 * Sets up the export context that Revit's export traversal calls while it walks a model, and keeps
 * its state in stacks whose tops are the current document, element, scope and transform. The
 * constructor seeds each stack with the host document, an identity transform and a visible root
 * group scope created through the session's importer. Start switches the thread culture to one
 * with a "." decimal separator and counts the elements to export, and Finish puts the saved
 * culture back. The node callbacks are empty: they let the traversal descend into views, elements,
 * faces, instances and links, and skip curves, polylines and points.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System;

namespace ExportContexts
{
    /// <summary>
    /// Revit drives this object through the IModelExportContext callbacks, so the values returned
    /// from the Begin methods and from IsCanceled decide how far the traversal goes.
    /// </summary>
    internal class MooExportContext : IModelExportContext
    {
        /// <summary>
        /// Set to InvalidElementId by the constructor, as are the other two material id fields
        /// below.
        /// </summary>
        private ElementId currentMaterialId;

        private ElementId previousMaterialId;

        private Dictionary<int, string> materialNames;

        private ElementId lastMaterialId;

        /// <summary>
        /// The top document is the one CurrentElement resolves ids against, and the constructor
        /// pushes the host document as its first entry.
        /// </summary>
        private Stack<Document> documentStack;

        /// <summary>
        /// An empty stack means there is no current element, and CurrentElementId then gives
        /// InvalidElementId rather than throwing.
        /// </summary>
        private Stack<ElementId> elementIdStack;

        /// <summary>
        /// Its bottom entry is the root group scope built in the constructor, so CurrentScope is
        /// only null when that entry has been popped.
        /// </summary>
        private Stack<SceneExport.ExportScope> scopeStack;

        /// <summary>
        /// Seeded with Transform.Identity, so the outermost level adds no transform.
        /// </summary>
        private Stack<Transform> transformStack;

        private Stack<Dictionary<int, SceneGeometry.ElementState>> elementStateStack;

        private Stack<ICollection<ElementId>> selectionStack;

        private int linkLevel;

        private UIDocument uiDocument;

        private Document document;

        private SceneExport.ExportSession session;

        private JalreBex.BelneTo.Revit.ExportSettings settings;

        private Category partsCategory;

        private Dictionary<string, Asset> assets;

        /// <summary>
        /// Maps a document path to a scene name, and the empty-string key is preset to
        /// "DefaultScene".
        /// </summary>
        private Dictionary<string, string> sceneNames;

        private HashSet<long> exportedIds;

        private int elementCount;

        /// <summary>
        /// Static, so this map is shared by every instance and lasts beyond a single export.
        /// </summary>
        private static Dictionary<Document, Dictionary<Document, int>> linkedDocumentIndices = new Dictionary<Document, Dictionary<Document, int>>();

        private HashSet<ElementId> processedElementIds;

        /// <summary>
        /// Written by Start and read by Finish, so Finish depends on Start having run first.
        /// </summary>
        private CultureInfo previousCulture;

        /// <summary>
        /// Gives InvalidElementId when the stack is empty instead of letting Peek throw.
        /// </summary>
        private ElementId CurrentElementId
        {
            get
            {
                if (elementIdStack.Count <= 0)
                {
                    return ElementId.InvalidElementId;
                }
                return elementIdStack.Peek();
            }
        }

        /// <summary>
        /// Looks the current id up in the top document, so an id from another document on the stack
        /// resolves against the wrong model.
        /// </summary>
        private Element CurrentElement
        {
            get
            {
                return documentStack.Peek().GetElement(CurrentElementId);
            }
        }

        private SceneExport.ExportScope CurrentScope
        {
            get
            {
                if (GetScopeCount(scopeStack) <= 0)
                {
                    return null;
                }
                return scopeStack.Peek();
            }
        }

        internal MooExportContext(Autodesk.Revit.ApplicationServices.Application application, SceneExport.ExportSession session, UIDocument uiDocument, SceneImport.ExportOptions options, Document document, JalreBex.BelneTo.Revit.ExportSettings settings)
        {
            currentMaterialId = ElementId.InvalidElementId;
            previousMaterialId = ElementId.InvalidElementId;
            materialNames = new Dictionary<int, string>();
            lastMaterialId = ElementId.InvalidElementId;
            documentStack = new Stack<Document>();
            elementIdStack = new Stack<ElementId>();
            scopeStack = new Stack<SceneExport.ExportScope>();
            transformStack = new Stack<Transform>();
            elementStateStack = new Stack<Dictionary<int, SceneGeometry.ElementState>>();
            selectionStack = new Stack<ICollection<ElementId>>();
            assets = new Dictionary<string, Asset>();
            sceneNames = new Dictionary<string, string>();
            exportedIds = new HashSet<long>();
            processedElementIds = new HashSet<ElementId>();

            this.document = document;
            this.session = session;
            this.settings = settings;
            this.uiDocument = uiDocument;
            transformStack.Push(Transform.Identity);
            sceneNames.Add(string.Empty, "DefaultScene");
            documentStack.Push(document);

            string sceneName = "Scene";
            // TryGetValue's out parameter replaces the initial "Scene". A document with an empty
            // PathName matches the preset entry and gets "DefaultScene". Any other path that
            // TryGetValidFileName accepts is added under that path.
            if (!sceneNames.TryGetValue(document.PathName, out sceneName) && ExportHelpers.MaterialExporter.TryGetValidFileName(document.PathName, out sceneName))
            {
                sceneNames.Add(document.PathName, sceneName);
            }

            this.session.SetRemapTable(new Dictionary<int, int>());
            string description = string.Empty;
            // linkLevel is still 0 at this point, so the root id packs the Scene kind, the site
            // location's integer id and level 0.
            long rootId = PackedKeys.IdAllocator.GetInstance().Pack(PackedKeys.IdAllocator.IdKind.Scene, document.SiteLocation.Id.IntegerValue, linkLevel);
            SceneExport.ExportScope rootScope = this.session.GetImporter().CreateItem(rootId, sceneName, null, description, SceneExport.ExportScope.ExportFlags.Group);
            scopeStack.Push(rootScope);
            // The root scope is marked visible before anything is nested under it.
            SetScopeState(rootScope, true);
            // Pairs the root scope with an empty element-state map so the two stacks begin at the
            // same depth.
            elementStateStack.Push(new Dictionary<int, SceneGeometry.ElementState>());
            partsCategory = ((Categories)GetCategories(document.Settings))[BuiltInCategory.OST_Parts];
        }

        public bool Start()
        {
            previousCulture = Thread.CurrentThread.CurrentCulture;
            // Clones the culture to get a writable copy, so the decimal separator can change
            // without touching the saved culture that Finish restores.
            CultureInfo culture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            SetDecimalSeparator(GetNumberFormat(culture), ".");
            Thread.CurrentThread.CurrentCulture = culture;

            FilteredElementCollector collector;
            // With an active view, only elements visible in that view are counted; without one,
            // the whole document is.
            if (documentStack.Peek().ActiveView != null)
            {
                collector = new FilteredElementCollector(documentStack.Peek(), documentStack.Peek().ActiveView.Id);
            }
            else
            {
                collector = new FilteredElementCollector(documentStack.Peek());
            }
            collector.WhereElementIsNotElementType();

            try
            {
                ICollection<ElementId> selectedIds = uiDocument.Selection.GetElementIds();
                selectionStack.Push(selectedIds);
                IList<Element> elements = collector.ToElements();
                // OR-ing with 1 sets the low bit, so the count is never zero and is rounded up to
                // odd: 0 gives 1, 4 gives 5, 5 stays 5.
                elementCount = GetElementCount(elements) | 1;
            }
            catch (Exception ex)
            {
                LogError("MooExportContext:Start", ex);
                // On failure the error is logged and the count falls back to 1, and Start still
                // returns true so the export goes on.
                elementCount = 1;
            }
            return true;
        }

        public void Finish()
        {
            Thread.CurrentThread.CurrentCulture = previousCulture;
        }

        public void OnPolymesh(PolymeshTopology node)
        {
        }

        public void OnMaterial(MaterialNode node)
        {
        }

        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnViewEnd(ElementId elementId)
        {
        }

        private string GetCurrentElementName()
        {
            Element element = CurrentElement;
            if (element == null)
            {
                // An invalid or unresolved current id yields an empty name instead of a null.
                return string.Empty;
            }
            return element.Name;
        }

        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnElementEnd(ElementId elementId)
        {
        }

        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnFaceEnd(FaceNode node)
        {
        }

        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnInstanceEnd(InstanceNode node)
        {
        }

        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnLinkEnd(LinkNode node)
        {
        }

        public void OnLight(LightNode node)
        {
        }

        public void OnRPC(RPCNode node)
        {
        }

        public RenderNodeAction OnCurve(CurveNode node)
        {
            // Skip here, and on polylines and points below, keeps line and point geometry out of
            // the export.
            return RenderNodeAction.Skip;
        }

        public RenderNodeAction OnPolyline(PolylineNode node)
        {
            return RenderNodeAction.Skip;
        }

        public RenderNodeAction OnPoint(PointNode node)
        {
            return RenderNodeAction.Skip;
        }

        public void OnLineSegment(LineSegment segment)
        {
        }

        public void OnPolylineSegments(PolylineSegments segments)
        {
        }

        public void OnText(TextNode node)
        {
        }

        public bool IsCanceled()
        {
            // Always false, so the traversal is never stopped from this context.
            return false;
        }

        /// <summary>
        /// Each of these static helpers casts its object arguments to the expected type, so passing
        /// anything else throws InvalidCastException.
        /// </summary>
        internal static int GetScopeCount(object stack)
        {
            return ((Stack<SceneExport.ExportScope>)stack).Count;
        }

        internal static void SetScopeState(object scope, bool state)
        {
            ((SceneExport.ExportScope)scope).SetIsVisible(state);
        }

        internal static object GetCategories(object documentSettings)
        {
            return ((Settings)documentSettings).Categories;
        }

        internal static object GetNumberFormat(object culture)
        {
            return ((CultureInfo)culture).NumberFormat;
        }

        internal static void SetDecimalSeparator(object numberFormat, object separator)
        {
            ((NumberFormatInfo)numberFormat).NumberDecimalSeparator = (string)separator;
        }

        internal static int GetElementCount(object elements)
        {
            return ((ICollection<Element>)elements).Count;
        }

        internal static void LogError(object message, object exception)
        {
            // Forwards the message and exception to the shared logger, and Start uses it when
            // counting fails.
            Logging.Logger.LogException((string)message, (Exception)exception);
        }
    }
}
