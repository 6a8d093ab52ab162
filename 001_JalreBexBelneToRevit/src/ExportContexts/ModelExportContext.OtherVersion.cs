/*
 * Turns a Revit custom-export traversal into a scene of group, instance, camera, light and asset
 * items. Revit calls the Begin and End callbacks in nesting order, and parallel stacks of
 * documents, element ids, scopes, transforms, per-material mesh maps and selections keep the top
 * entry as the context of the current callback. OnMaterial picks the material, OnPolymesh collects
 * triangles per material, and the End callbacks move those meshes into the enclosing item.
 * Instance geometry is shared through the session's node groups, and synchronize mode skips
 * elements the export service already holds unless they are pending.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using SceneMaterials;
using JalreBex.BelneTo.Revit;
using ExportHelpers;
using SceneImport;
using DalnoRo.Framework.MathLib;
using PackedKeys;
using Logging;
using RevitDocumentCache;
using SceneGeometry;
using SceneExport;
using TelriRo.CameraNodes;

namespace ExportContexts
{
    /// <summary>
    /// Holds the traversal state for one export pass; a new instance starts with the host document,
    /// an identity transform and the root scene item already on their stacks.
    /// </summary>
    internal class ModelExportContext : IModelExportContext
    {
        private bool _isCanceled;

        /// <summary>
        /// Called at the start of each element with processed divided by total; the first element
        /// reports 0, and the total is kept nonzero so the division is defined.
        /// </summary>
        internal Action<float> ProgressCallback;

        /// <summary>
        /// First element that passed the selection test. While it is set, elements begun before it
        /// ends skip that test, and OnElementEnd or OnLinkEnd clears it when the matching id ends.
        /// OnLinkBegin sets it to a selected link instance so the whole linked model passes.
        /// </summary>
        private ElementId _rootElementId = ElementId.InvalidElementId;

        /// <summary>
        /// Outermost element that was filtered out but still traversed with Proceed. While set,
        /// OnPolymesh, OnMaterial and OnInstanceBegin ignore their input; only the first skipped id
        /// is stored, so later skips do not overwrite it, and it is cleared when that same element
        /// ends.
        /// </summary>
        private ElementId _skippedElementId = ElementId.InvalidElementId;

        /// <summary>
        /// Non-null while inside an instance whose geometry group already exists in the session;
        /// OnPolymesh then drops incoming triangles because the stored entries are reused. Reset to
        /// null at each instance and element end.
        /// </summary>
        private ElementId _currentSymbolId;

        private Dictionary<int, string> _categoryNames = new Dictionary<int, string>();

        /// <summary>
        /// Material id of the latest OnMaterial call; it keys the per-material mesh map, so
        /// polymeshes after the same material land in one mesh.
        /// </summary>
        private ElementId _currentMaterialId = ElementId.InvalidElementId;

        /// <summary>
        /// Builder for that material, or null when the id is not a Material or the element is
        /// filtered; OnPolymesh scales UVs only when it is present.
        /// </summary>
        private MaterialBuilder _currentMaterial;

        /// <summary>
        /// The following stacks run in parallel with the traversal: the top entry of each is the
        /// context for the current callback, and each Begin method pushes what its End method pops.
        /// </summary>
        private Stack<Document> _documents = new Stack<Document>();

        private Stack<ElementId> _elementIds = new Stack<ElementId>();

        /// <summary>
        /// A null entry marks a scope that receives no output; CurrentScope returns it and callers
        /// test for null.
        /// </summary>
        private Stack<ExportScope> _scopes = new Stack<ExportScope>();

        private Stack<Transform> _transforms = new Stack<Transform>();

        /// <summary>
        /// Per scope, maps a material id to the mesh collecting that material's triangles.
        /// </summary>
        private Stack<Dictionary<int, ElementState>> _meshMaps = new Stack<Dictionary<int, ElementState>>();

        /// <summary>
        /// Only used in Selection mode: the host selection at the bottom, and for each entered link
        /// the link document's own selection.
        /// </summary>
        private Stack<ICollection<ElementId>> _selections = new Stack<ICollection<ElementId>>();

        /// <summary>
        /// Zero for the host; each link gets a number that also seeds _nodeCounter and forms the
        /// index part of the link's packed id.
        /// </summary>
        private int _linkIndex;

        /// <summary>
        /// Index part of packed ids; reset to _linkIndex at each element and incremented for each
        /// new mesh, instance, light and RPC, so several nodes from one element get distinct ids.
        /// </summary>
        private int _nodeCounter;

        private UIDocument _uiDocument;

        private Document _hostDocument;

        private ExportSession _session;

        private ExportSettings _settings;

        private bool _nodeVisible;

        private bool _nodeEnabled;

        /// <summary>
        /// Set while inside a link whose contents must be exported whole: a full export, a pending
        /// link instance or type, or a selected link turns it on.
        /// </summary>
        private bool _forceExport;

        /// <summary>
        /// Result of ExportService.UpdateBoundingBox in OnViewBegin; when true, synchronize mode
        /// does not skip already-exported elements.
        /// </summary>
        private bool _requiresFullExport;

        private Category _plantingCategory;

        /// <summary>
        /// Looked up by rendering-asset name as a second source when the asset itself yields no
        /// texture path.
        /// </summary>
        private Dictionary<string, Asset> _assets = new Dictionary<string, Asset>();

        internal TelriroExporter Exporter;

        /// <summary>
        /// Cache from document path to scene name; seeded with the empty path mapped to
        /// DefaultScene, so a document whose path name is empty resolves without the file-name
        /// helper.
        /// </summary>
        private Dictionary<string, string> _sceneNames = new Dictionary<string, string>();

        /// <summary>
        /// Denominator for progress; grown by each included link's element count.
        /// </summary>
        private int _totalElements;

        private int _processedElements;

        /// <summary>
        /// Zero normal and zero UV shared by every vertex that has no normal or UV of its own.
        /// </summary>
        private XYZ _defaultNormal = new XYZ();

        private UV _defaultUv = new UV();

        private View3D _view3D;

        private CameraInfo _cameraInfo;

        /// <summary>
        /// Camera elements met during traversal; in synchronize mode OnViewEnd exports views whose
        /// names match one of them.
        /// </summary>
        private HashSet<ElementId> _cameraIds = new HashSet<ElementId>();

        /// <summary>
        /// Static, so it outlives this context: per host document, maps a link instance id to the
        /// index it got first, which keeps link ids the same across repeated exports.
        /// </summary>
        private static Dictionary<Document, Dictionary<int, int>> s_linkIndices = new Dictionary<Document, Dictionary<int, int>>();

        /// <summary>
        /// Model bounding box of the first instance seen for each symbol id, used to decide whether
        /// later instances can share that symbol's geometry group.
        /// </summary>
        private Dictionary<int, BoundingBoxXYZ> _instanceBounds = new Dictionary<int, BoundingBoxXYZ>();

        /// <summary>
        /// Source of group keys for instances that must not share geometry; NextNegativeId
        /// decrements before returning, so the first key handed out is -2.
        /// </summary>
        private int _nextNegativeId = -1;

        /// <summary>
        /// Id of the element being traversed, or InvalidElementId before any element has begun.
        /// </summary>
        private ElementId CurrentElementId()
        {
            return _elementIds.Count <= 0 ? ElementId.InvalidElementId : _elementIds.Peek();
        }

        /// <summary>
        /// Resolves the current id in the top document, so inside a link it looks in the linked
        /// document.
        /// </summary>
        private Element CurrentElement()
        {
            return _documents.Peek().GetElement(CurrentElementId());
        }

        private ExportScope CurrentScope()
        {
            return _scopes.Count <= 0 ? null : _scopes.Peek();
        }

        /// <summary>
        /// Packs kind, id and index into one long node key through the shared IdAllocator instance.
        /// </summary>
        private static long MakeNodeId(IdAllocator.IdKind kind, int value, int index)
        {
            return IdAllocator.GetInstance().Pack(kind, value, index);
        }

        /// <summary>
        /// Returns the cached scene name for the document's path. On a miss the name comes from
        /// MaterialExporter.TryGetValidFileName and is cached only when that call succeeds;
        /// otherwise its out value is returned without caching.
        /// </summary>
        private string GetSceneName(Document document)
        {
            string sceneName;
            if (!_sceneNames.TryGetValue(document.PathName, out sceneName)
                && MaterialExporter.TryGetValidFileName(document.PathName, out sceneName))
            {
                _sceneNames.Add(document.PathName, sceneName);
            }
            return sceneName;
        }

        /// <summary>
        /// Pushes a null scope plus an empty mesh map so the pops in OnElementEnd stay balanced for
        /// elements that produce no scene item; anything gathered into that map is cleared there
        /// without being attached.
        /// </summary>
        private void PushEmptyScope()
        {
            _scopes.Push(null);
            _meshMaps.Push(new Dictionary<int, ElementState>());
        }

        /// <summary>
        /// Sets up the host as the bottom of every stack. The root item's id is built from the site
        /// location id, else from the default 3D view's id, else from the hash of the path name;
        /// _nodeCounter is still 0 here, so the index part is 0.
        /// </summary>
        internal ModelExportContext(Autodesk.Revit.ApplicationServices.Application application, ExportSession session,
            UIDocument uiDocument, ExportOptions options, Document document, ExportSettings settings)
        {
            _hostDocument = document;
            _session = session;
            _settings = settings;
            _uiDocument = uiDocument;
            _transforms.Push(Transform.Identity);
            _sceneNames.Add("", "DefaultScene");
            _documents.Push(document);
            var sceneName = GetSceneName(document);
            // Starts the session with an empty remap table; OnInstanceEnd fills it with group key
            // to element id.
            _session.SetRemapTable(new Dictionary<int, int>());
            var description = string.Empty;
            long rootId;
            if (document.SiteLocation != null)
            {
                rootId = MakeNodeId(IdAllocator.IdKind.Scene, document.SiteLocation.Id.IntegerValue, _nodeCounter);
            }
            else
            {
                var view3D = MaterialExporter.FindDefault3DView(document);
                if (view3D != null)
                {
                    rootId = MakeNodeId(IdAllocator.IdKind.Scene, view3D.Id.IntegerValue, _nodeCounter);
                }
                else
                {
                    rootId = MakeNodeId(IdAllocator.IdKind.Scene, document.PathName.GetHashCode(), _nodeCounter);
                }
            }
            // The root has no parent item and is the scope that top-level elements attach to.
            var root = _session.GetImporter().CreateItem(rootId, sceneName, null, description,
                ExportScope.ExportFlags.Group);
            _scopes.Push(root);
            root.SetIsVisible(true);
            _meshMaps.Push(new Dictionary<int, ElementState>());
            _plantingCategory = document.Settings.Categories.get_Item(BuiltInCategory.OST_Planting);
        }

        /// <summary>
        /// Runs before traversal: fixes the thread's decimal separator, records the selection in
        /// Selection mode, and counts non-type elements, limited to the active view when there is
        /// one, for progress. Returns true even when counting fails.
        /// </summary>
        public bool Start()
        {
            // Works on a clone because the current culture may be read-only; with '.' as
            // separator, numbers formatted later on this thread use a dot regardless of the user's
            // locale.
            var cultureInfo = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            FilteredElementCollector filteredElementCollector;
            if (_documents.Peek().ActiveView != null)
            {
                filteredElementCollector = new FilteredElementCollector(_documents.Peek(),
                    _documents.Peek().ActiveView.Id);
            }
            else
            {
                filteredElementCollector = new FilteredElementCollector(_documents.Peek());
            }
            filteredElementCollector.WhereElementIsNotElementType();
            try
            {
                if (_settings.ExportContent == ExportSettings.ExportContentMode.Selection)
                {
                    ICollection<ElementId> collection = _uiDocument.Selection.GetElementIds();
                    _selections.Push(collection);
                }
                var list = filteredElementCollector.ToElements();
                // OR with 1 makes the count odd and never zero, so the progress division is
                // defined: 10 elements give 11, 7 stay 7, 0 gives 1.
                _totalElements = list.Count | 1;
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:Start", ex);
                _totalElements = 1;
            }
            return true;
        }

        /// <summary>
        /// When no Exporter is attached, clears the export service's element-id record for the top
        /// document by passing null.
        /// </summary>
        public void Finish()
        {
            if (Exporter != null)
            {
                return;
            }
            ExportService.GetInstance().SetElementIds(_documents.Peek(), null);
        }

        /// <summary>
        /// Appends one polymesh to the mesh for the current material in the top mesh map, creating
        /// that mesh on first use. Input is dropped while an element is skipped or while a stored
        /// instance group is being reused.
        /// </summary>
        public void OnPolymesh(PolymeshTopology node)
        {
            if (_skippedElementId != ElementId.InvalidElementId)
            {
                return;
            }
            if (_currentSymbolId != null)
            {
                return;
            }
            try
            {
                ElementState mesh;
                var dictionary = _meshMaps.Peek();
                if (!dictionary.TryGetValue(_currentMaterialId.IntegerValue, out mesh))
                {
                    // The mesh id uses the current element and _nodeCounter, which is then
                    // advanced so a second material on the same element gets another id and name.
                    var meshId = MakeNodeId(IdAllocator.IdKind.Mesh, CurrentElementId().IntegerValue, _nodeCounter);
                    mesh = new ElementState(_session, meshId, "Mesh" + _nodeCounter);
                    mesh.SetMaterialId(_currentMaterialId.IntegerValue);
                    dictionary[_currentMaterialId.IntegerValue] = mesh;
                    _nodeCounter++;
                }
                // Existing vertex count, added to every facet index so indices point at this
                // polymesh's vertices after the earlier ones: with 4 vertices already stored,
                // facet (0,1,2) becomes (4,5,6).
                var offset = (uint)mesh.GetVertices().Count;
                var points = node.GetPoints();
                var uvs = node.GetUVs();
                var numberOfPoints = node.NumberOfPoints;
                var num = 0;
                while (num < numberOfPoints)
                {
                    XYZ xyz = points[num];
                    UV uv;
                    if (node.NumberOfUVs > 0)
                    {
                        var sourceUv = uvs[num];
                        if (_currentMaterial != null)
                        {
                            // Applies u' = (u + offsetX) * scaleX, and the same for v: u 0.5 with
                            // scale 2 and offset 0.25 gives 1.5.
                            uv = new UV(
                                (float)sourceUv.U * _currentMaterial.TextureScaleX() + _currentMaterial.TextureOffsetX() * _currentMaterial.TextureScaleX(),
                                (float)sourceUv.V * _currentMaterial.TextureScaleY() + _currentMaterial.TextureOffsetY() * _currentMaterial.TextureScaleY());
                        }
                        else
                        {
                            uv = new UV((float)sourceUv.U, (float)sourceUv.V);
                        }
                    }
                    else
                    {
                        // Without UVs from Revit, every vertex gets the shared zero UV.
                        uv = _defaultUv;
                    }
                    // Each vertex gets the shared zero normal; no per-vertex normal is read from
                    // the polymesh.
                    var vertex = new ElementState.VertexData(xyz, _defaultNormal, uv);
                    mesh.GetVertices().AddLast(vertex);
                    num++;
                }
                var facets = node.GetFacets();
                var numberOfFacets = node.NumberOfFacets;
                num = 0;
                while (num < numberOfFacets)
                {
                    var polymeshFacet = facets[num];
                    var v1 = (uint)polymeshFacet.V1 + offset;
                    var v2 = (uint)polymeshFacet.V2 + offset;
                    var v3 = (uint)polymeshFacet.V3 + offset;
                    mesh.GetFaceIndices().AddLast(v1);
                    mesh.GetFaceIndices().AddLast(v2);
                    mesh.GetFaceIndices().AddLast(v3);
                    num++;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:OnPolymesh", ex);
            }
        }

        /// <summary>
        /// Name of the current element, or an empty string when the id does not resolve in the top
        /// document.
        /// </summary>
        private string CurrentElementName()
        {
            var element = CurrentElement();
            if (element != null)
            {
                return element.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Makes the node's material current for the following polymeshes and builds its
        /// MaterialBuilder once per material id. Builders are kept in the session's material
        /// bindings, so later elements reuse them. Nothing happens under a null scope or a skipped
        /// element, and the current material is cleared first so an early return leaves no builder
        /// from the previous material.
        /// </summary>
        public void OnMaterial(MaterialNode node)
        {
            _currentMaterial = null;
            _currentMaterialId = ElementId.InvalidElementId;
            if (CurrentScope() == null)
            {
                return;
            }
            if (_skippedElementId != ElementId.InvalidElementId)
            {
                return;
            }
            try
            {
                _currentMaterialId = node.MaterialId;
                var materialKey = _currentMaterialId.IntegerValue;
                // On a hit the cached builder is used unchanged, including its texture scale and
                // offset.
                if (_session.GetMaterialBindings().TryGetValue(materialKey, out _currentMaterial))
                {
                    return;
                }
                var document = _documents.Peek();
                Material material = document.GetElement(_currentMaterialId) as Material;
                // If the id is not a Material, _currentMaterialId stays set, so polymeshes still
                // group by it but get no UV scaling, and no binding is stored.
                if (material == null)
                {
                    return;
                }
                _currentMaterial = new MaterialBuilder(_session,
                    MakeNodeId(IdAllocator.IdKind.Material, materialKey, 0), material.Name);
                _currentMaterial.SetSubstitutionKey("");
                if (material.Color.IsValid)
                {
                    _currentMaterial.SetDiffuseColor(new Color3(material.Color.Red,
                        material.Color.Green, material.Color.Blue));
                }
                else
                {
                    _currentMaterial.SetDiffuseColor(default(Color3));
                }
                // Revit transparency runs 0 to 100; 25 gives opacity 0.01 * 75 = 0.75.
                _currentMaterial.SetOpacity(0.01f * (100 - material.Transparency));
                Asset renderingAsset = null;
                var appearanceAsset = document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
                if (appearanceAsset != null)
                {
                    renderingAsset = appearanceAsset.GetRenderingAsset();
                }
                if (renderingAsset != null)
                {
                    // The VersionGUID property's value is read through reflection on the runtime
                    // type's Value property and becomes the substitution key when the setting
                    // allows it.
                    var versionProperty = renderingAsset.FindByName("VersionGUID");
                    if (versionProperty != null && _settings.GetUseTelriroMaterials())
                    {
                        var valueProperty = versionProperty.GetType().GetProperty("Value");
                        if (valueProperty != null)
                        {
                            _currentMaterial.SetSubstitutionKey(valueProperty.GetValue(versionProperty).ToString());
                        }
                    }
                    // Starts from the diffuse color; ReadTextureProperties may change it through
                    // ref, and the final color is written back after the texture branch.
                    var color = _currentMaterial.DiffuseColor();
                    var texturePath = string.Empty;
                    if (_settings.ExportTextures != ExportSettings.TextureExportMode.None)
                    {
                        var textureFolder = _session.GetTexturePath();
                        if (Exporter != null)
                        {
                            textureFolder = Exporter.ExportFolder;
                        }
                        float uScale, vScale, uOffset, vOffset;
                        texturePath = MaterialExporter.ReadTextureProperties(renderingAsset, textureFolder, ref color,
                            out uScale, out vScale, out uOffset, out vOffset);
                        // Second attempt with the asset stored under the same name in _assets,
                        // made only when the first gave no path.
                        if (string.IsNullOrEmpty(texturePath) && _assets.TryGetValue(renderingAsset.Name, out renderingAsset))
                        {
                            texturePath = MaterialExporter.ReadTextureProperties(renderingAsset, textureFolder, ref color,
                                out uScale, out vScale, out uOffset, out vOffset);
                        }
                        if (!string.IsNullOrEmpty(texturePath))
                        {
                            // The texture key is built from the path's hash, so the same path
                            // within a run maps to the same attribute.
                            var textureId = string.Concat("img-", texturePath.GetHashCode().ToString());
                            // Outside Reference mode the attribute holds the texture folder's own
                            // name plus the file name, a path relative to the folder's parent;
                            // Reference mode holds the full source path.
                            if (_settings.ExportTextures != ExportSettings.TextureExportMode.Reference)
                            {
                                var directory = new DirectoryInfo(textureFolder);
                                _session.AddAttribute(textureId, directory.Name + "\\" + Path.GetFileName(texturePath));
                            }
                            else
                            {
                                _session.AddAttribute(textureId, texturePath);
                            }
                            _currentMaterial.SetMaterialKey(textureId);
                            _currentMaterial.SetTextureScaleX(uScale);
                            _currentMaterial.SetTextureScaleY(vScale);
                            _currentMaterial.SetTextureOffsetX(uOffset);
                            _currentMaterial.SetTextureOffsetY(vOffset);
                        }
                    }
                    _currentMaterial.SetDiffuseColor(color);
                }
                // Stored even without a rendering asset, so the next lookup of this id hits the
                // cache.
                _session.GetMaterialBindings()[materialKey] = _currentMaterial;
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:OnMaterial", ex);
            }
        }

        /// <summary>
        /// Name of the material with this id in the top document, or an empty string if it is not a
        /// Material or the lookup throws.
        /// </summary>
        private string GetMaterialName(ElementId materialId)
        {
            try
            {
                if (_documents.Peek().GetElement(materialId) is Material material)
                {
                    return material.Name;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:GetMaterialName", ex);
            }
            return "";
        }

        /// <summary>
        /// True only when the id resolves to a Material in the top document; a thrown lookup is
        /// logged and gives false.
        /// </summary>
        private bool IsMaterial(ElementId materialId)
        {
            try
            {
                if (_documents.Peek().GetElement(materialId) is Material)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:IsMaterialValid", ex);
            }
            return false;
        }

        public bool IsCanceled()
        {
            return _isCanceled;
        }

        /// <summary>
        /// Captures the camera and the 3D view, then lets ExportService compare the view's section
        /// box, or null when none is active, with its stored bounds; its result sets
        /// _requiresFullExport. Non-3D views leave that flag unchanged.
        /// </summary>
        public RenderNodeAction OnViewBegin(ViewNode node)
        {
            node.LevelOfDetail = -1;
            _cameraInfo = node.GetCameraInfo();
            _view3D = _documents.Peek().GetElement(node.ViewId) as View3D;
            if (_view3D == null)
            {
                return RenderNodeAction.Proceed;
            }
            if (_view3D.IsSectionBoxActive)
            {
                var sectionBox = _view3D.GetSectionBox();
                _requiresFullExport = ExportService.GetInstance().UpdateBoundingBox(_documents.Peek(), sectionBox);
                return RenderNodeAction.Proceed;
            }
            _requiresFullExport = ExportService.GetInstance().UpdateBoundingBox(_documents.Peek(), null);
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// After traversal, creates one camera item for each non-template 3D view in the top
        /// document. Outside synchronize mode every view is exported; in synchronize mode only
        /// views for which EventManager.RemovePendingElement returns true, or whose name matches a
        /// camera element met during traversal. The ended view is marked active only when no
        /// Exporter is attached and the document has not been synchronized.
        /// </summary>
        public void OnViewEnd(ElementId elementId)
        {
            try
            {
                var collector = new FilteredElementCollector(_documents.Peek()).OfClass(typeof(View3D));
                foreach (var item in collector)
                {
                    var view = (View3D)item;
                    if (view.IsTemplate)
                    {
                        continue;
                    }
                    bool export;
                    if (_session.GetState() != ExportSession.ExportState.Synchronize)
                    {
                        export = true;
                    }
                    else if (EventManager.RemovePendingElement(_documents.Peek(), view.Id.IntegerValue))
                    {
                        export = true;
                    }
                    else
                    {
                        export = false;
                        foreach (var cameraId in _cameraIds)
                        {
                            var camera = _documents.Peek().GetElement(cameraId);
                            if (camera != null && camera.Name == view.Name)
                            {
                                export = true;
                                break;
                            }
                        }
                    }
                    if (!export)
                    {
                        continue;
                    }
                    // _nodeCounter is not advanced here, so camera ids differ only by view id.
                    var cameraNodeId = MakeNodeId(IdAllocator.IdKind.Camera, view.Id.IntegerValue, _nodeCounter);
                    var scope = _session.GetImporter().CreateItem(cameraNodeId, view.Name, null,
                        string.Empty, ExportScope.ExportFlags.Camera);
                    if (Exporter == null && !EventManager.WasSynchronized(_documents.Peek()))
                    {
                        ((object)scope as VisibilityController).SetIsActive(view.Id == elementId);
                    }
                    scope.SetIsHidden(false);
                    scope.SetIsSelected(false);
                    var orientation = view.GetOrientation();
                    // The target is one step along the forward direction, so only the direction
                    // matters.
                    var matrix = BuildLookAtMatrix(orientation.EyePosition,
                        orientation.EyePosition + orientation.ForwardDirection, orientation.UpDirection);
                    scope.SetTransform(matrix);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:OnViewEnd", ex);
            }
        }

        /// <summary>
        /// Builds a camera-to-world matrix column by column: column 0 is up × back, column 1 the up
        /// vector, column 2 back = eye - target, column 3 the eye position with w = 1. Eye (0,0,0),
        /// forward (0,1,0), up (0,0,1) give back (0,-1,0) and column 0 (1,0,0).
        /// </summary>
        private Matrix BuildLookAtMatrix(XYZ eye, XYZ target, XYZ up)
        {
            var result = default(Matrix);
            var other = eye - target;
            other.Normalize();
            var vector2 = up;
            var vector = vector2.CrossProduct(other);
            vector.Normalize();
            vector2.Normalize();
            result.set_Columns(0, new Vector4((float)vector.X, (float)vector.Y, (float)vector.Z, 0f));
            result.set_Columns(1, new Vector4((float)vector2.X, (float)vector2.Y, (float)vector2.Z, 0f));
            result.set_Columns(2, new Vector4((float)other.X, (float)other.Y, (float)other.Z, 0f));
            result.set_Columns(3, new Vector4((float)eye.X, (float)eye.Y, (float)eye.Z, 1f));
            return result;
        }

        /// <summary>
        /// Decides per element whether it becomes a group item, an empty scope, or is skipped,
        /// pushing one scope entry for OnElementEnd to pop. Filtered-out elements return Proceed
        /// with _skippedElementId set rather than Skip, so their nested callbacks still arrive but
        /// are ignored.
        /// </summary>
        public RenderNodeAction OnElementBegin(ElementId elementId)
        {
            var scopeCount = _scopes.Count;
            // Ids inside an element start from the link index, so the same element id in the host
            // (index 0) and in a link (its own index) packs to different keys.
            _nodeCounter = _linkIndex;
            _currentMaterial = null;
            _currentMaterialId = ElementId.InvalidElementId;
            try
            {
                if (ProgressCallback != null)
                {
                    // Reported before the increment, so the first element reports 0.
                    ProgressCallback(_processedElements / (float)_totalElements);
                }
                _processedElements++;
                long collapseId = 0L;
                _elementIds.Push(elementId);
                var element = _documents.Peek().GetElement(elementId);
                var nodeId = MakeNodeId(IdAllocator.IdKind.Element, elementId.IntegerValue, _nodeCounter);
                // Both the element id and its type id are registered against this node key.
                IdAllocator.GetInstance().Register(elementId.IntegerValue, nodeId);
                IdAllocator.GetInstance().Register(element.GetTypeId().IntegerValue, nodeId);
                ICollection<ElementId> selection = null;
                if (_settings.ExportContent == ExportSettings.ExportContentMode.Selection)
                {
                    selection = _selections.Peek();
                    if (element is Wall wall && wall.IsStackedWallMember && selection.Contains(wall.StackedWallOwnerId))
                    {
                        selection.Add(element.Id);
                    }
                }
                // Sun settings and import instances produce no item and are skipped.
                if (element is SunAndShadowSettings)
                {
                    PushEmptyScope();
                    return RenderNodeAction.Skip;
                }
                if (element is ImportInstance)
                {
                    PushEmptyScope();
                    return RenderNodeAction.Skip;
                }
                if (element is RevitLinkInstance)
                {
                    PushEmptyScope();
                    // A link instance gets an empty scope; its geometry arrives through
                    // OnLinkBegin, which pushes its own scope, and only when linked files are
                    // included.
                    return _settings.GetIncludeLinkedFiles() ? RenderNodeAction.Proceed : RenderNodeAction.Skip;
                }
                // Synchronize shortcut: an element already held by the export service is skipped
                // unless it or its type is pending in EventManager, and one recorded as removed is
                // skipped without that check. A full export or a forced link bypasses the
                // shortcut.
                if (!_forceExport && !_requiresFullExport
                    && _session.GetState() == ExportSession.ExportState.Synchronize
                    && ExportService.GetInstance().ContainsElement(_hostDocument, nodeId))
                {
                    var synchronized = false;
                    if (!ExportService.GetInstance().ContainsRemovedElement(_hostDocument, nodeId))
                    {
                        synchronized = EventManager.IsPendingElement(_documents.Peek(), elementId.IntegerValue);
                        if (!synchronized && element.GetTypeId() != ElementId.InvalidElementId)
                        {
                            synchronized = EventManager.IsPendingElement(_documents.Peek(), element.GetTypeId().IntegerValue);
                        }
                    }
                    if (!synchronized)
                    {
                        PushEmptyScope();
                        return RenderNodeAction.Skip;
                    }
                }
                // In Selection mode, an element begun outside any root is filtered unless it or
                // its group is selected; selection is non-null here because it was read under the
                // same mode test.
                if (_settings.ExportContent == ExportSettings.ExportContentMode.Selection
                    && _rootElementId == ElementId.InvalidElementId
                    && !selection.Contains(element.Id))
                {
                    var inSelectedGroup = element.GroupId != ElementId.InvalidElementId
                        && selection.Contains(_documents.Peek().GetElement(element.GroupId).Id);
                    if (!inSelectedGroup)
                    {
                        if (_skippedElementId == ElementId.InvalidElementId)
                        {
                            _skippedElementId = elementId;
                        }
                        PushEmptyScope();
                        return RenderNodeAction.Proceed;
                    }
                }
                // The first element to pass becomes the root; elements begun before it ends, such
                // as a link's contents, skip the selection test.
                if (_rootElementId == ElementId.InvalidElementId)
                {
                    _rootElementId = elementId;
                }
                // Elements MaterialExporter filters for this view and settings are marked deleted
                // in EventManager and traversed as skipped.
                if (MaterialExporter.ShouldSkipElement(_documents.Peek(), element, _hostDocument.ActiveView, _settings))
                {
                    if (_skippedElementId == ElementId.InvalidElementId)
                    {
                        _skippedElementId = elementId;
                    }
                    EventManager.MarkElementAsDeleted(_documents.Peek(), elementId.IntegerValue);
                    PushEmptyScope();
                    return RenderNodeAction.Proceed;
                }
                _nodeVisible = false;
                _nodeEnabled = false;
                // Camera elements are collected for OnViewEnd and produce no item here.
                if (element.Category != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Cameras)
                {
                    PushEmptyScope();
                    _cameraIds.Add(element.Id);
                    return RenderNodeAction.Skip;
                }
                long familyNodeId = 0L;
                long typeNodeId = 0L;
                long categoryNodeId = 0L;
                // Same key as nodeId above, since the inputs match.
                var scopeId = MakeNodeId(IdAllocator.IdKind.Element, elementId.IntegerValue, _nodeCounter);
                var scope = _session.GetImporter().CreateItem(scopeId, CurrentElementName(), CurrentScope(),
                    string.Empty, ExportScope.ExportFlags.Group);
                _scopes.Push(scope);
                _meshMaps.Push(new Dictionary<int, ElementState>());
                // These zeros are overwritten below through CurrentScope(), which is this same
                // scope after the push.
                scope.SetCustomData(collapseId);
                scope.SetNodeGuid(categoryNodeId);
                scope.SetSequenceId(typeNodeId);
                scope.SetSourceGuid(familyNodeId);
                // Both flags are false at this point, so the item starts not hidden and not
                // selected.
                scope.SetIsHidden(_nodeVisible);
                scope.SetIsSelected(_nodeEnabled);
                var document = _documents.Peek();
                // Family instances take category, family and type guids from their symbol and type
                // element; the BIM parameters come from the symbol when present.
                if (element is FamilyInstance familyInstance)
                {
                    var symbol = familyInstance.Symbol;
                    var family = symbol.Family;
                    if (_settings.GetExportBimInfo())
                    {
                        if (symbol != null)
                        {
                            scope.SetParametersInfo(MaterialExporter.GroupParametersByGroup(document, symbol.GetOrderedParameters()));
                        }
                        else
                        {
                            scope.SetParametersInfo(MaterialExporter.GroupParametersByGroup(document, element.GetOrderedParameters()));
                        }
                    }
                    if (_settings.CollapseMode == ExportSettings.CollapseModeOption.ByType)
                    {
                        GetSceneName(document);
                    }
                    categoryNodeId = _session.RegisterGuidName(_linkIndex, symbol.Category.Id.IntegerValue, symbol.Category.Name);
                    familyNodeId = _session.RegisterGuidName(_linkIndex, family.Id.IntegerValue, family.Name);
                    var typeElement = document.GetElement(element.GetTypeId());
                    typeNodeId = _session.RegisterGuidName(_linkIndex, typeElement.Id.IntegerValue, typeElement.Name);
                    CurrentScope().SetNodeGuid(categoryNodeId);
                    CurrentScope().SetSequenceId(typeNodeId);
                    CurrentScope().SetSourceGuid(familyNodeId);
                }
                else
                {
                    if (_settings.GetExportBimInfo())
                    {
                        if (element.GetTypeId() != ElementId.InvalidElementId)
                        {
                            var typeElement = document.GetElement(element.GetTypeId());
                            if (typeElement != null)
                            {
                                scope.SetParametersInfo(MaterialExporter.GroupParametersByGroup(document, typeElement.GetOrderedParameters()));
                            }
                            else
                            {
                                scope.SetParametersInfo(MaterialExporter.GroupParametersByGroup(document, element.GetOrderedParameters()));
                            }
                        }
                        else
                        {
                            scope.SetParametersInfo(MaterialExporter.GroupParametersByGroup(document, element.GetOrderedParameters()));
                        }
                    }
                    // Other elements with a category reuse the category guid as the family guid
                    // and take the type guid from the element itself; uncategorized ones keep
                    // zeros.
                    if (element.Category != null)
                    {
                        if (_settings.CollapseMode == ExportSettings.CollapseModeOption.ByType)
                        {
                            GetSceneName(document);
                        }
                        categoryNodeId = _session.RegisterGuidName(_linkIndex, element.Category.Id.IntegerValue, element.Category.Name);
                        familyNodeId = categoryNodeId;
                        typeNodeId = _session.RegisterGuidName(_linkIndex, element.Id.IntegerValue, element.Name);
                        CurrentScope().SetNodeGuid(categoryNodeId);
                        CurrentScope().SetSequenceId(typeNodeId);
                        CurrentScope().SetSourceGuid(familyNodeId);
                    }
                }
                scope.SetJsonData(string.Empty);
                // The collapse key groups items by family or type guid; any other mode leaves 0.
                if (_settings.CollapseMode == ExportSettings.CollapseModeOption.ByFamily)
                {
                    collapseId = familyNodeId;
                }
                else if (_settings.CollapseMode == ExportSettings.CollapseModeOption.ByType)
                {
                    collapseId = typeNodeId;
                }
                CurrentScope().SetCustomData(collapseId);
                return RenderNodeAction.Proceed;
            }
            catch (Exception ex)
            {
                // If the scope was already pushed before the failure, return without pushing
                // another; otherwise fall through to the empty scope below.
                Logger.LogException("MooExportContext:OnElementBegin", ex);
                if (_scopes.Count > scopeCount)
                {
                    return RenderNodeAction.Proceed;
                }
            }
            PushEmptyScope();
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Moves the element's collected meshes into its scope's instance entries, clears the skip
        /// and root markers when this element owns them, then pops the element's stack entries. The
        /// pops run outside the try so the stacks stay in step even after an error.
        /// </summary>
        public void OnElementEnd(ElementId elementId)
        {
            try
            {
                if (elementId == _skippedElementId)
                {
                    _skippedElementId = ElementId.InvalidElementId;
                }
                if (_rootElementId == elementId)
                {
                    _rootElementId = ElementId.InvalidElementId;
                }
                var dictionary = _meshMaps.Peek();
                if (dictionary.Count > 0 && CurrentScope() != null)
                {
                    // Grows the list's capacity by the number of meshes when they would not fit,
                    // so the adds below need at most one reallocation.
                    if (CurrentScope().GetInstanceEntries().Capacity < CurrentScope().GetInstanceEntries().Count + dictionary.Count)
                    {
                        CurrentScope().GetInstanceEntries().Capacity += dictionary.Count;
                    }
                    foreach (var keyValuePair in dictionary)
                    {
                        CurrentScope().GetInstanceEntries().Add(keyValuePair.Value);
                    }
                }
                // Cleared even under a null scope, so geometry gathered for an empty scope is
                // dropped.
                dictionary.Clear();
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:OnElementEnd", ex);
            }
            _elementIds.Pop();
            _scopes.Pop();
            _meshMaps.Pop();
            _currentSymbolId = null;
        }

        /// <summary>
        /// Faces need no handling of their own; their triangles arrive through OnPolymesh.
        /// </summary>
        public RenderNodeAction OnFaceBegin(FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }

        public void OnFaceEnd(FaceNode node)
        {
        }

        private int NextNegativeId()
        {
            _nextNegativeId--;
            return _nextNegativeId;
        }

        /// <summary>
        /// Creates a child item for a family instance and decides whether it reuses a stored
        /// geometry group. The group key is the symbol id when the instance's bounds allow sharing,
        /// or a fresh negative key otherwise. When the session already holds a group for the key,
        /// its entries are reused and _currentSymbolId stays set so OnPolymesh ignores the
        /// instance's triangles.
        /// </summary>
        public RenderNodeAction OnInstanceBegin(InstanceNode node)
        {
            // Advanced before the skip test, so skipped instances still consume an index.
            _nodeCounter++;
            if (_skippedElementId != ElementId.InvalidElementId)
            {
                // Skipped instances push only a mesh map, matching the single pop in
                // OnInstanceEnd's skip branch.
                _meshMaps.Push(new Dictionary<int, ElementState>());
                return RenderNodeAction.Skip;
            }
            var transform = node.GetTransform();
            // The node's transform is pushed as given and becomes the item's transform, relative
            // to its parent item.
            _transforms.Push(transform);
            _currentSymbolId = node.GetSymbolId();
            var nodeIndex = _currentSymbolId.IntegerValue;
            // Uses the owning element's bounds: view bounds that differ from model bounds give a
            // private negative key. With equal bounds, the instance shares the symbol's group when
            // the first recorded instance of that symbol had the same size, gets a negative key
            // when the size differs, and records its bounds when it is the first.
            var viewBounds = CurrentElement().get_BoundingBox(_view3D);
            if (viewBounds != null)
            {
                var modelBounds = CurrentElement().get_BoundingBox(null);
                if (modelBounds != null)
                {
                    BoundingBoxXYZ knownBounds = null;
                    _instanceBounds.TryGetValue(nodeIndex, out knownBounds);
                    if (!viewBounds.Min.IsAlmostEqualTo(modelBounds.Min) || !viewBounds.Max.IsAlmostEqualTo(modelBounds.Max))
                    {
                        nodeIndex = NextNegativeId();
                    }
                    else if (knownBounds != null)
                    {
                        if (!(knownBounds.Max - knownBounds.Min).IsAlmostEqualTo(modelBounds.Max - modelBounds.Min))
                        {
                            nodeIndex = NextNegativeId();
                        }
                    }
                    else if (!_instanceBounds.ContainsKey(nodeIndex))
                    {
                        _instanceBounds.Add(nodeIndex, modelBounds);
                    }
                }
            }
            var element = _documents.Peek().GetElement(_currentSymbolId);
            Parameter parameter = null;
            if (element is FamilySymbol)
            {
                // A parameter read only on family symbols; when it has a value the item is created
                // as an Asset instead of an Instance and, with the setting on, its string becomes
                // the substitution key.
                parameter = element.get_Parameter((BuiltInParameter)(-1005195));
            }
            var hasValue = parameter != null && parameter.HasValue;
            var instanceId = MakeNodeId(IdAllocator.IdKind.Instance, CurrentElementId().IntegerValue, _nodeCounter);
            var instance = _session.GetImporter().CreateItem(instanceId, node.NodeName, CurrentScope(), string.Empty,
                hasValue ? ExportScope.ExportFlags.Asset : ExportScope.ExportFlags.Instance);
            // Category, family, type and collapse keys are copied from the enclosing element
            // scope.
            instance.SetCustomData(CurrentScope().GetCustomData());
            instance.SetNodeGuid(CurrentScope().GetNodeGuid());
            instance.SetSourceGuid(CurrentScope().GetSourceGuid());
            instance.SetSequenceId(CurrentScope().GetSequenceId());
            instance.SetIsHidden(_nodeVisible);
            instance.SetIsSelected(_nodeEnabled);
            var matrix = MaterialExporter.ToMatrix(_transforms.Peek());
            instance.SetGroupKey(nodeIndex);
            instance.SetTransform(matrix);
            if (hasValue && _settings.GetUseTelriroObjects())
            {
                instance.SetSubstitutionKey(parameter.AsString());
            }
            _scopes.Push(instance);
            _meshMaps.Push(new Dictionary<int, ElementState>());
            // No stored group means this instance collects geometry itself: _currentSymbolId is
            // cleared so OnPolymesh accepts triangles, and OnInstanceEnd stores them as a new
            // group.
            if (!_session.GetNodeGroups().ContainsKey(nodeIndex))
            {
                _currentSymbolId = null;
                return RenderNodeAction.Proceed;
            }
            // Uses the session's list object for this key, so the instance item points at the same
            // entries as earlier instances with that key.
            CurrentScope().SetInstanceEntries(_session.GetNodeGroups()[nodeIndex]);
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Moves collected meshes into the instance item; when the instance built a new group,
        /// stores the entries in the session's node groups under the group key and maps that key to
        /// the owning element's id in the remap table. Then pops the instance's stack entries.
        /// </summary>
        public void OnInstanceEnd(InstanceNode node)
        {
            if (_skippedElementId != ElementId.InvalidElementId)
            {
                // Pops only the mesh map pushed by the skip branch of OnInstanceBegin.
                _meshMaps.Pop();
                return;
            }
            var dictionary = _meshMaps.Peek();
            if (dictionary.Count > 0 && CurrentScope() != null)
            {
                var meshes = CurrentScope().GetInstanceEntries();
                if (meshes.Capacity < meshes.Count + dictionary.Count)
                {
                    meshes.Capacity += dictionary.Count;
                }
                foreach (var keyValuePair in dictionary)
                {
                    CurrentScope().GetInstanceEntries().Add(keyValuePair.Value);
                }
                dictionary.Clear();
                if (_currentSymbolId == null)
                {
                    var nodeIndex = CurrentScope().GetGroupKey();
                    _session.GetNodeGroups()[nodeIndex] = CurrentScope().GetInstanceEntries();
                    _session.GetRemapTable()[nodeIndex] = CurrentElement().Id.IntegerValue;
                }
            }
            _currentSymbolId = null;
            _transforms.Pop();
            _scopes.Pop();
            _meshMaps.Pop();
        }

        /// <summary>
        /// Enters a linked document: finds the host link instance that placed it, gives the link a
        /// stable index, creates a top-level group item with the link transform, and pushes the
        /// link's document and selection. Returns Skip when linked files are excluded, and
        /// OnLinkEnd then returns before popping anything.
        /// </summary>
        public RenderNodeAction OnLinkBegin(LinkNode node)
        {
            if (!_settings.GetIncludeLinkedFiles())
            {
                return RenderNodeAction.Skip;
            }
            // An identity transform is pushed for the link; the link's placement is carried by the
            // link item's transform instead.
            _transforms.Push(Transform.Identity);
            var linkDocument = node.GetDocument();
            var symbolId = node.GetSymbolId();
            if (linkDocument != null)
            {
                try
                {
                    var collector = new FilteredElementCollector(_documents.Peek()).OfClass(typeof(RevitLinkInstance));
                    // Falls back to the symbol id when no top-level link instance of this type has
                    // the same transform.
                    var linkInstanceId = symbolId;
                    foreach (var item in collector)
                    {
                        var revitLinkInstance = (RevitLinkInstance)item;
                        var revitLinkType = _documents.Peek().GetElement(revitLinkInstance.GetTypeId()) as RevitLinkType;
                        if (revitLinkType.GetParentId() == ElementId.InvalidElementId
                            && revitLinkType.Id == symbolId
                            && revitLinkInstance.GetTransform().AlmostEqual(node.GetTransform()))
                        {
                            linkInstanceId = revitLinkInstance.Id;
                            break;
                        }
                    }
                    // A new link takes the next index unless this host document already stored one
                    // for the same link instance, in which case that index is reused: a first link
                    // gets 1, and a later export of the same host finds 1 again.
                    _linkIndex++;
                    Dictionary<int, int> dictionary;
                    if (s_linkIndices.TryGetValue(_hostDocument, out dictionary))
                    {
                        int existingIndex;
                        if (dictionary.TryGetValue(linkInstanceId.IntegerValue, out existingIndex))
                        {
                            _linkIndex = existingIndex;
                        }
                        else
                        {
                            dictionary.Add(linkInstanceId.IntegerValue, _linkIndex);
                        }
                    }
                    else
                    {
                        dictionary = new Dictionary<int, int>();
                        dictionary.Add(linkInstanceId.IntegerValue, _linkIndex);
                        s_linkIndices.Add(_hostDocument, dictionary);
                    }
                    var sceneName = GetSceneName(linkDocument);
                    var linkNodeId = MakeNodeId(IdAllocator.IdKind.Link, linkInstanceId.IntegerValue, _linkIndex);
                    // A full export forces every link; in synchronize mode a pending link instance
                    // or link type also forces it, so its elements bypass the already-exported
                    // shortcut.
                    _forceExport = _requiresFullExport;
                    if (!_requiresFullExport && _session.GetState() == ExportSession.ExportState.Synchronize)
                    {
                        var synchronized = EventManager.IsPendingElement(_documents.Peek(), linkInstanceId.IntegerValue);
                        if (!synchronized)
                        {
                            synchronized = EventManager.IsPendingElement(_documents.Peek(), symbolId.IntegerValue);
                        }
                        _forceExport |= synchronized;
                    }
                    // Suffixing the index keeps scene names distinct when one file is linked
                    // several times.
                    sceneName = sceneName + "-" + _linkIndex;
                    // Parent is null, so the link item sits beside the host root rather than under
                    // the current element.
                    var linkScope = _session.GetImporter().CreateItem(linkNodeId, sceneName, null, string.Empty,
                        ExportScope.ExportFlags.Group);
                    _scopes.Push(linkScope);
                    linkScope.SetIsVisible(true);
                    var matrix = MaterialExporter.ToMatrix(node.GetTransform());
                    linkScope.SetTransform(matrix);
                    _meshMaps.Push(new Dictionary<int, ElementState>());
                    FilteredElementCollector linkCollector;
                    if (linkDocument.ActiveView != null)
                    {
                        linkCollector = new FilteredElementCollector(linkDocument, linkDocument.ActiveView.Id);
                    }
                    else
                    {
                        linkCollector = new FilteredElementCollector(linkDocument);
                    }
                    linkCollector.WhereElementIsNotElementType();
                    if (_settings.ExportContent == ExportSettings.ExportContentMode.Selection)
                    {
                        // A selected link instance becomes the root and is forced, so all its
                        // elements pass the selection test.
                        if (_selections.Peek().Contains(linkInstanceId))
                        {
                            _rootElementId = linkInstanceId;
                            _forceExport = true;
                        }
                        try
                        {
                            // The link document's own selection is pushed; if reading it throws,
                            // an empty list is pushed so the stack depth still matches the pop in
                            // OnLinkEnd.
                            ICollection<ElementId> collection = new UIDocument(linkDocument).Selection.GetElementIds();
                            _selections.Push(collection);
                        }
                        catch (Exception)
                        {
                            _selections.Push(new List<ElementId>());
                        }
                    }
                    // Adds the link's element count to the progress total.
                    _totalElements += linkCollector.ToElements().Count;
                }
                catch (Exception ex)
                {
                    Logger.LogException("MooExportContext:OnLinkBegin", ex);
                }
            }
            // Pushed even when the link document is null or the setup threw, because OnLinkEnd
            // pops a document for every link it handles.
            _documents.Push(linkDocument);
            return RenderNodeAction.Proceed;
        }

        /// <summary>
        /// Undoes OnLinkBegin in reverse: pops the transform, then the scope, mesh map and
        /// selection only when the link had a document, then the document. Resets _forceExport to
        /// the full-export flag so host elements after the link use the normal synchronize test.
        /// </summary>
        public void OnLinkEnd(LinkNode node)
        {
            if (!_settings.GetIncludeLinkedFiles())
            {
                return;
            }
            if (_rootElementId == node.GetSymbolId())
            {
                _rootElementId = ElementId.InvalidElementId;
            }
            _forceExport = _requiresFullExport;
            try
            {
                _transforms.Pop();
                if (node.GetDocument() != null)
                {
                    _scopes.Pop();
                    _meshMaps.Pop();
                    if (_settings.ExportContent == ExportSettings.ExportContentMode.Selection)
                    {
                        _selections.Pop();
                    }
                }
                _documents.Pop();
            }
            catch (Exception ex)
            {
                Logger.LogException("MooExportContext:OnLinkEnd", ex);
            }
        }

        /// <summary>
        /// Adds a light item under the current scope with the light's transform; advancing
        /// _nodeCounter keeps several lights of one element on different ids.
        /// </summary>
        public void OnLight(LightNode node)
        {
            _nodeCounter++;
            var lightNodeId = MakeNodeId(IdAllocator.IdKind.Light, CurrentElementId().IntegerValue, _nodeCounter);
            var scope = _session.GetImporter().CreateItem(lightNodeId, node.NodeName, CurrentScope(), string.Empty,
                ExportScope.ExportFlags.Light);
            scope.SetIsHidden(false);
            scope.SetIsSelected(false);
            var matrix = MaterialExporter.ToMatrix(node.GetTransform());
            scope.SetTransform(matrix);
        }

        /// <summary>
        /// Adds an RPC item as an Asset under the current scope; with the setting on, the asset's
        /// RPCTypeID dump becomes its substitution key.
        /// </summary>
        public void OnRPC(RPCNode node)
        {
            _nodeCounter++;
            var rpcNodeId = MakeNodeId(IdAllocator.IdKind.Rpc, CurrentElementId().IntegerValue, _nodeCounter);
            var scope = _session.GetImporter().CreateItem(rpcNodeId, node.NodeName, CurrentScope(), string.Empty,
                ExportScope.ExportFlags.Asset);
            scope.SetIsHidden(false);
            scope.SetIsSelected(false);
            var matrix = MaterialExporter.ToMatrix(node.GetTransform());
            scope.SetTransform(matrix);
            var asset = node.GetAsset();
            if (!_settings.GetUseTelriroObjects())
            {
                return;
            }
            scope.SetSubstitutionKey(MaterialExporter.DumpAsset(asset, "RPCTypeID"));
        }

        /// <summary>
        /// Curves are not exported.
        /// </summary>
        public RenderNodeAction OnCurve(CurveNode node)
        {
            return RenderNodeAction.Skip;
        }

        /// <summary>
        /// Polylines are not exported.
        /// </summary>
        public RenderNodeAction OnPolyline(PolylineNode node)
        {
            return RenderNodeAction.Skip;
        }

        /// <summary>
        /// Points are not exported.
        /// </summary>
        public RenderNodeAction OnPoint(PointNode node)
        {
            return RenderNodeAction.Skip;
        }

        /// <summary>
        /// Left empty, since curve nodes are skipped.
        /// </summary>
        public void OnLineSegment(LineSegment segment)
        {
        }

        /// <summary>
        /// Left empty, since polyline nodes are skipped.
        /// </summary>
        public void OnPolylineSegments(PolylineSegments segments)
        {
        }

        /// <summary>
        /// Text nodes are not exported.
        /// </summary>
        public void OnText(TextNode node)
        {
        }
    }
}
