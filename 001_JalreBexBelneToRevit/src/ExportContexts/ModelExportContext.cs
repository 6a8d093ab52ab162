/*
 * Walks a Revit model through the custom-export callbacks and builds a scene tree of elements,
 * instances, links, lights, cameras and meshes through SceneExporter. Begin callbacks push onto
 * parallel stacks (documents, element ids, scene elements, transforms, per-material mesh caches,
 * selections), and the matching end callbacks pop them, so the top of each stack describes the
 * node being visited. OnMaterial sets the current material, and OnPolymesh uses it to pick or
 * create a mesh and to scale UVs; meshes move into their owning scene element in the end
 * callbacks. In Update state, cached unchanged elements are skipped and instance geometry is
 * shared through group keys. Start sets a culture that Finish restores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Visual;

using DalnoRo.Framework.MathLib;

using JalreBex.BelneTo.Revit;
using SceneMaterials;
using PackedKeys;
using SceneExport;
using SceneImport;
using SceneGeometry;
using Bridge;
using RevitDocumentCache;
using Logging;
using TelriRo.CameraNodes;

namespace ExportContexts
{
	internal class ModelExportContext : IModelExportContext
	{
		/// <summary>
		/// Category id compared in OnElementBegin; elements of this category are recorded in
		/// CameraElementIds and skipped instead of exported as geometry.
		/// </summary>
		private const int CameraCategoryId = (int)BuiltInCategory.OST_Cameras;
		/// <summary>
		/// Built-in parameter read from family symbols in OnInstanceBegin; when it has a value, the
		/// instance becomes a Proxy item and its string can become the substitution key.
		/// </summary>
		private const BuiltInParameter SubstitutionKeyParameter = (BuiltInParameter)(-1005195);

		/// <summary>
		/// Invoked at each OnElementBegin with the fraction of elements visited so far,
		/// m_iCompCount / m_iNumOfComps.
		/// </summary>
		internal Action<float> progressCallback;

		bool m_bCancelExport = false;

		/// <summary>
		/// First element accepted while exporting a selection; while set, nested elements count as
		/// selected, and OnElementEnd or OnLinkEnd clears it when that id ends.
		/// </summary>
		ElementId m_cRootElementId = ElementId.InvalidElementId;
		/// <summary>
		/// First element found outside the selection or rejected by ShouldSkipElement; while set,
		/// materials, meshes and instances below it are ignored, and it is cleared only when that
		/// same id reaches OnElementEnd.
		/// </summary>
		ElementId m_cLastIgnoredElement = ElementId.InvalidElementId;
		/// <summary>
		/// Symbol of the instance being visited; non-null while its geometry group already exists,
		/// which makes OnPolymesh drop incoming meshes.
		/// </summary>
		ElementId m_cCurrentSymbolId;

		Dictionary<int, string> m_cStructureMaterials = null;
		ElementId m_cCurrentMaterialId;

		/// <summary>
		/// Binding chosen by OnMaterial; null when the material could not be resolved, in which
		/// case OnPolymesh copies UVs unscaled.
		/// </summary>
		private MaterialBinding m_hCurrentMaterial;

		Stack<Document>							m_documentStack			= new Stack<Document>();
		Stack<ElementId>						m_elementIdStack		= new Stack<ElementId>();
		Stack<SceneElement>						m_sceneElementStack		= new Stack<SceneElement>();
		Stack<Transform>						m_transformStack		= new Stack<Transform>();
		/// <summary>
		/// One dictionary per open element, instance or link, keyed by material id, so each
		/// material gets one MeshBuilder per node.
		/// </summary>
		Stack<Dictionary<int, MeshBuilder>>		m_meshCacheStack		= new Stack<Dictionary<int, MeshBuilder>>();
		/// <summary>
		/// Only used in SelectedOnly mode: the host selection from Start, plus one selection per
		/// visited link.
		/// </summary>
		Stack<ICollection<ElementId>>			m_selectedElementsStack	= new Stack<ICollection<ElementId>>();

		/// <summary>
		/// Index of the document being traversed: 0 for the host, raised by OnLinkBegin; it seeds
		/// m_iNodeCounter and the guid registrations.
		/// </summary>
		int m_iDocumentIndex = 0;
		/// <summary>
		/// Reset to m_iDocumentIndex at each element and incremented per mesh, instance, light and
		/// RPC, so the packed keys created under one element differ.
		/// </summary>
		int m_iNodeCounter = 0;

		private UIDocument m_hUIDocument;
		private Document m_hDocument;

		private SceneExporter m_hSceneExporter;

		private ExportSettings m_hExportSettings;

		private bool m_bIsHidden;
		private bool m_bIsSelected;
		/// <summary>
		/// Set from link state in OnLinkBegin; when true, OnElementBegin re-exports elements even
		/// if the Update cache already holds them.
		/// </summary>
		private bool m_bForceExport;
		/// <summary>
		/// Result of the section-box update in OnViewBegin; a changed box disables cache skipping
		/// for the whole traversal.
		/// </summary>
		private bool m_bBoundingBoxChanged;

		Category m_cPlantingCategory = null;

		Dictionary<string, Autodesk.Revit.DB.Visual.Asset> CacheAssets = null;

		internal TelriroExporter exporter = null;

		private Dictionary<string, string> CacheScenes = new Dictionary<string, string>();

		private int m_iNumOfComps = 0;
		private int m_iCompCount = 0;

		XYZ m_cDefaultNormal;
		UV m_cDefaultUV;

		View3D CurrentView = null;
		CameraInfo CurrentCamera = null;

		/// <summary>
		/// Camera elements met during traversal; OnViewEnd re-exports 3D views whose name matches
		/// one of them.
		/// </summary>
		HashSet<ElementId> CameraElementIds;

		/// <summary>
		/// Model bounding box first seen for each symbol id, used to decide whether later instances
		/// can share that symbol's geometry group.
		/// </summary>
		Dictionary<int, BoundingBoxXYZ> CacheBBoxes;

		/// <summary>
		/// Source of negative group keys handed out by NextGroupKey.
		/// </summary>
		private int m_iGroupKeyCounter;

		private CultureInfo m_hPreviousCulture;

		/// <summary>
		/// Static, so it outlives a single export: per host document, maps link instance ids to the
		/// document index they were first given, keeping indices stable across exports.
		/// </summary>
		private static Dictionary<Document, Dictionary<int, int>> CacheLinkIndices = new Dictionary<Document, Dictionary<int, int>>();

		/// <summary>
		/// Id on top of the element stack, or InvalidElementId before any element has begun.
		/// </summary>
		private ElementId GetCurrentInstanceId()
		{
			if(m_elementIdStack.Count > 0)
			{
				return m_elementIdStack.Peek();
			}

			return ElementId.InvalidElementId;
		}

		/// <summary>
		/// Resolves the current id in the top document of the stack, so inside a link it looks up
		/// the linked document.
		/// </summary>
		private Element GetCurrentElement()
		{
			return m_documentStack.Peek().GetElement(GetCurrentInstanceId());
		}

		/// <summary>
		/// Top of the scene stack; entries can be null for skipped elements, so callers must handle
		/// null as well as an empty stack.
		/// </summary>
		private SceneElement GetCurrentSceneElement()
		{
			if (m_sceneElementStack.Count > 0)
			{
				return m_sceneElementStack.Peek();
			}

			return null;
		}

		/// <summary>
		/// Seeds every stack with the host document's root state, so the first callbacks have a
		/// document, an identity transform, a root scene item and a mesh cache to peek.
		/// </summary>
		internal ModelExportContext(Autodesk.Revit.ApplicationServices.Application hApplication, SceneExporter hSceneExporter,
			UIDocument hUIDocument, SceneImporter hSceneImporter, Document hDocument, ExportSettings hExportSettings)
		{
			m_hDocument = hDocument;
			m_hSceneExporter = hSceneExporter;
			m_hExportSettings = hExportSettings;
			m_hUIDocument = hUIDocument;
			CameraElementIds = new HashSet<ElementId>();
			CacheBBoxes = new Dictionary<int, BoundingBoxXYZ>();
			CacheAssets = new Dictionary<string, Autodesk.Revit.DB.Visual.Asset>();
			m_transformStack.Push(Transform.Identity);
			// Seeded entry: a document whose PathName is empty finds "DefaultScene" through
			// TryGetValue.
			CacheScenes.Add("", "DefaultScene");
			m_documentStack.Push(hDocument);

			if (!CacheScenes.TryGetValue(hDocument.PathName, out string cSceneName) && RevitMaterialExporter.TryGetFileName(hDocument.PathName, out cSceneName))
			{
				CacheScenes.Add(hDocument.PathName, cSceneName);
			}

			// Starts the export with an empty group-key remap table that OnInstanceEnd fills.
			m_hSceneExporter.SetRemapTable(new Dictionary<int, int>());

			// Root key comes from the site location id, else the default 3D view id, else a hash
			// of the path name.
			long iRootGuid;
			if (hDocument.SiteLocation != null)
			{
				iRootGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Project, hDocument.SiteLocation.Id.IntegerValue, m_iNodeCounter);
			}
			else
			{
				View3D hView3D = RevitMaterialExporter.FindDefault3DView(hDocument);
				iRootGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Project, hView3D != null ? hView3D.Id.IntegerValue : hDocument.PathName.GetHashCode(), m_iNodeCounter);
			}

			SceneElement hRoot = m_hSceneExporter.GetImporter().CreateItem(iRootGuid, cSceneName, null, string.Empty, SceneElement.ItemKind.Element);
			m_sceneElementStack.Push(hRoot);
			hRoot.SetIsVisible(true);
			m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());
			m_cPlantingCategory = hDocument.Settings.Categories.get_Item(BuiltInCategory.OST_Planting);
		}

		/// <summary>
		/// Forces '.' as decimal separator on a clone of the current culture so numbers written
		/// during export don't depend on the user's locale; Finish restores the saved culture.
		/// </summary>
		public bool Start()
		{
			m_hPreviousCulture = Thread.CurrentThread.CurrentCulture;
			var hCurrentCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			hCurrentCulture.NumberFormat.NumberDecimalSeparator = ".";
			Thread.CurrentThread.CurrentCulture = hCurrentCulture;

			// Counts elements of the active view when there is one, otherwise the whole document;
			// the count feeds progress.
			var hElementCollector = this.m_documentStack.Peek().ActiveView != null
				? new FilteredElementCollector(this.m_documentStack.Peek(), this.m_documentStack.Peek().ActiveView.Id)
				: new FilteredElementCollector(this.m_documentStack.Peek());

			hElementCollector.WhereElementIsNotElementType();

			try
			{
				// Current selection only
				if (this.m_hExportSettings.ExportContent == ExportSettings.ExportContentKind.SelectedOnly)
				{
					var cElementIds = this.m_hUIDocument.Selection.GetElementIds();

					// Pushed here and peeked by OnElementBegin; OnElementBegin can add stacked
					// wall members to it.
					this.m_selectedElementsStack.Push(cElementIds);
				}

				var hElements = hElementCollector.ToElements();

				// Keep track of current progress
				this.m_iNumOfComps = hElements.Count | 1;
			}
			catch (Exception ex)
			{
				Logger.LogException("MooExportContext:Start", ex);
				m_iNumOfComps = 1;
			}

			return true;
		}

		public void Finish()
		{
			// When no exporter is attached, the element ids held by DocumentCache for this
			// document are set to null.
			if (this.exporter == null)
			{
				DocumentCache.GetInstance().SetElementIds(m_documentStack.Peek(), null);
			}

			Thread.CurrentThread.CurrentCulture = m_hPreviousCulture;
		}

		/// <summary>
		/// Appends one polymesh to the mesh for the current material, creating it on first use, and
		/// reindexes its facets after the vertices already in that mesh.
		/// </summary>
		public void OnPolymesh(PolymeshTopology node)
		{
			if(m_cLastIgnoredElement != ElementId.InvalidElementId)
			{
				// Ignore meshes as we are on an element we do not export ..
				return;
			}

			if(m_cCurrentSymbolId != null)
			{
				// Geometry of this symbol is already exported
				return;
			}

			try
			{
				var hMeshCache = m_meshCacheStack.Peek();
				MeshBuilder hMesh;

				// Meshes are keyed by material within the current node, so several polymeshes of
				// one material merge into one MeshBuilder.
				if (!hMeshCache.TryGetValue(m_cCurrentMaterialId.IntegerValue, out hMesh))
				{
					long iMeshId = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Mesh, GetCurrentInstanceId().IntegerValue, m_iNodeCounter);

					hMesh = new MeshBuilder(m_hSceneExporter, iMeshId, "Mesh" + m_iNodeCounter);
					hMesh.SetMaterialId(m_cCurrentMaterialId.IntegerValue);

					hMeshCache[m_cCurrentMaterialId.IntegerValue] = hMesh;
					m_iNodeCounter++;
				}

				// Offset for this polymesh's indices: if the mesh already has 8 vertices, facet
				// (0,1,2) becomes (8,9,10).
				UInt32 PrevOffsetVertexID = (UInt32)hMesh.GetVertices().Count;

				IList<XYZ> Vertices = node.GetPoints();
				IList<UV>  UVs		= node.GetUVs();

				int NumPoints = node.NumberOfPoints;

				// Every vertex gets the default normal; UVs are taken only when the node has them,
				// otherwise m_cDefaultUV.
				for (int uvV = 0; uvV < NumPoints; ++uvV)
				{
					var vertPos = Vertices[uvV];

					if(node.NumberOfUVs > 0)
					{
						UV tmpUV = UVs[uvV];
						UV vertUV;

						if (m_hCurrentMaterial != null)
						{
							// Applies (u + offsetX) * scaleX, and likewise for V: u 0.5, offset
							// 0.25 and scale 2 give 1.5.
							vertUV = new UV((float)tmpUV.U * m_hCurrentMaterial.TextureScaleX() + m_hCurrentMaterial.TextureOffsetX() * m_hCurrentMaterial.TextureScaleX(), (float)tmpUV.V * m_hCurrentMaterial.TextureScaleY() + m_hCurrentMaterial.TextureOffsetY() * m_hCurrentMaterial.TextureScaleY());
						}
						else
						{
							vertUV = new UV((float)(tmpUV.U), (float)(tmpUV.V));
						}

						var vert = new MeshBuilder.MeshVertex(vertPos, m_cDefaultNormal, vertUV);
						hMesh.GetVertices().AddLast(vert);
					}
					else
					{
						var vert = new MeshBuilder.MeshVertex(vertPos, m_cDefaultNormal, m_cDefaultUV);
						hMesh.GetVertices().AddLast(vert);
					}
				}

				IList<PolymeshFacet> Facets = node.GetFacets();

				int NumFacets = node.NumberOfFacets;

				UInt32 IX = 0;
				UInt32 IY = 0;
				UInt32 IZ = 0;

				for (int i = 0; i < NumFacets; ++i)
				{
					var facet = Facets[i];

					IX = (UInt32)facet.V1;
					IY = (UInt32)facet.V2;
					IZ = (UInt32)facet.V3;

					hMesh.GetFaceIndices().AddLast(PrevOffsetVertexID + IX);
					hMesh.GetFaceIndices().AddLast(PrevOffsetVertexID + IY);
					hMesh.GetFaceIndices().AddLast(PrevOffsetVertexID + IZ);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("MooExportContext:OnPolymesh", ex);
			}
		}

		private string GetCurrentEntityName()
		{
			return GetCurrentElement()?.Name ?? string.Empty;
		}

		/// <summary>
		/// Resets the current material, then reuses a binding already stored under this material id
		/// or builds a new one from the material's color, transparency and rendering asset.
		/// </summary>
		public void OnMaterial(MaterialNode node)
		{
			m_hCurrentMaterial = null;
			m_cCurrentMaterialId = ElementId.InvalidElementId;

			if (GetCurrentSceneElement() == null)
			{
				return;
			}

			if (m_cLastIgnoredElement != ElementId.InvalidElementId)
			{
				return;
			}

			try
			{
				m_cCurrentMaterialId = node.MaterialId;
				int iMaterialId = m_cCurrentMaterialId.IntegerValue;

				// Each material id is converted once per exporter; later calls reuse the stored
				// binding.
				if (m_hSceneExporter.GetMaterialBindings().TryGetValue(iMaterialId, out m_hCurrentMaterial))
				{
					return;
				}

				Document hMaterialDocument = m_documentStack.Peek();
				var		 cMaterial =  hMaterialDocument.GetElement(m_cCurrentMaterialId) as Autodesk.Revit.DB.Material;

				// A non-material id leaves m_hCurrentMaterial null and stores no binding, but
				// m_cCurrentMaterialId keeps the id, so meshes still group by it.
				if (cMaterial == null)
				{
					return;
				}

				m_hCurrentMaterial = new MaterialBinding(m_hSceneExporter, PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Material, iMaterialId, 0), cMaterial.Name);
				m_hCurrentMaterial.SetSubstitutionKey("");

				if (cMaterial.Color.IsValid)
				{
					m_hCurrentMaterial.SetDiffuseColor(new Color3(cMaterial.Color.Red, cMaterial.Color.Green, cMaterial.Color.Blue));
				}
				else
				{
					m_hCurrentMaterial.SetDiffuseColor(default(Color3));
				}

				// Maps Revit transparency to opacity: transparency 30 gives 0.01 * 70 = 0.7.
				m_hCurrentMaterial.SetOpacity(0.01f * (100 - cMaterial.Transparency));

				Autodesk.Revit.DB.Visual.Asset hMaterialAsset = null;
				var hAppearance = hMaterialDocument.GetElement(cMaterial.AppearanceAssetId) as AppearanceAssetElement;

				if (hAppearance != null)
				{
					hMaterialAsset = hAppearance.GetRenderingAsset();
				}

				if (hMaterialAsset != null)
				{
					// The asset's VersionGUID value is read through reflection on its Value
					// property and becomes the substitution key when Telriro materials are
					// enabled.
					AssetProperty hVersionProp = hMaterialAsset["VersionGUID"];
					PropertyInfo hValueProp = null;

					if (hVersionProp != null && m_hExportSettings.GetUseTelriroMaterials())
					{
						hValueProp = hVersionProp.GetType().GetProperty("Value");

						if (hValueProp != null)
						{
							m_hCurrentMaterial.SetSubstitutionKey(hValueProp.GetValue(hVersionProp).ToString());
						}
					}

					// ExtractTextureInfo may change this color by ref; it is written back to the
					// binding after texture handling.
					Color3 cDiffuseColor = m_hCurrentMaterial.DiffuseColor();
					string cTexturePath = string.Empty;

					if (m_hExportSettings.ExportTextures != ExportSettings.TextureExportMode.None)
					{
						string cExportFolder = m_hSceneExporter.GetTexturePath();

						// An attached exporter's folder takes precedence over the scene exporter's
						// texture path.
						if (exporter != null)
						{
							cExportFolder = exporter.ExportFolder;
						}

						cTexturePath = RevitMaterialExporter.ExtractTextureInfo(hMaterialAsset, cExportFolder, ref cDiffuseColor, out float fScaleX, out float fScaleY, out float fOffsetX, out float fOffsetY);

						// With no texture found, retries with an asset of the same name held in
						// CacheAssets.
						if (string.IsNullOrEmpty(cTexturePath) && CacheAssets.TryGetValue(hMaterialAsset.Name, out hMaterialAsset))
						{
							cTexturePath = RevitMaterialExporter.ExtractTextureInfo(hMaterialAsset, cExportFolder, ref cDiffuseColor, out fScaleX, out fScaleY, out fOffsetX, out fOffsetY);
						}

						if (!string.IsNullOrEmpty(cTexturePath))
						{
							// Texture attribute names derive from the path's hash, so the same
							// path yields the same name within one run.
							string cTextureName = "img-" + cTexturePath.GetHashCode().ToString();

							// In modes other than Export, the attribute holds folder name plus
							// file name: folder "tex" and texture "brick.png" give
							// "tex\brick.png".
							if (m_hExportSettings.ExportTextures != ExportSettings.TextureExportMode.Export)
							{
								var hTextureFolder = new DirectoryInfo(cExportFolder);
								m_hSceneExporter.AddAttribute(cTextureName, hTextureFolder.Name + "\\" + Path.GetFileName(cTexturePath));
							}
							else
							{
								m_hSceneExporter.AddAttribute(cTextureName, cTexturePath);
							}

							m_hCurrentMaterial.SetMaterialKey(cTextureName);
							m_hCurrentMaterial.SetTextureScaleX(fScaleX);
							m_hCurrentMaterial.SetTextureScaleY(fScaleY);
							m_hCurrentMaterial.SetTextureOffsetX(fOffsetX);
							m_hCurrentMaterial.SetTextureOffsetY(fOffsetY);
						}
					}

					m_hCurrentMaterial.SetDiffuseColor(cDiffuseColor);
				}

				// Stored even when texture extraction failed, so the binding is reused for later
				// nodes with this material.
				m_hSceneExporter.GetMaterialBindings()[iMaterialId] = m_hCurrentMaterial;
			}
			catch (Exception ex)
			{
				Logger.LogException("MooExportContext:OnMaterial", ex);
			}
		}

		/// <summary>
		/// Looks the id up in the current top document; any exception is logged and an empty name
		/// is returned.
		/// </summary>
		private string GetMaterialName(ElementId iMatID)
		{
			try
			{
				Autodesk.Revit.DB.Material hMat = m_documentStack.Peek().GetElement(iMatID) as Autodesk.Revit.DB.Material;
				if (hMat != null)
				{
					return hMat.Name;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("MooExportContext:GetMaterialName", ex);
			}

			return "";
		}

		/// <summary>
		/// True only when the id resolves to a Material in the current top document; exceptions are
		/// logged and give false.
		/// </summary>
		private bool IsMaterialValid(ElementId iMatID)
		{
			try
			{
				Autodesk.Revit.DB.Material hMat = m_documentStack.Peek().GetElement(iMatID) as Autodesk.Revit.DB.Material;
				if (hMat != null)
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

		/// <summary>
		/// Returns true if the export process has been cancelled.
		/// </summary>
		public bool IsCanceled()
		{
			return m_bCancelExport;
		}

		/// <summary>
		/// Sets LevelOfDetail to -1, records the camera and 3D view, and passes the view's section
		/// box (or null) to DocumentCache, keeping whether the box changed.
		/// </summary>
		public RenderNodeAction OnViewBegin(ViewNode node)
		{
			node.LevelOfDetail = -1;

			CurrentCamera = node.GetCameraInfo();
			CurrentView = this.m_documentStack.Peek().GetElement(node.ViewId) as View3D;

			if(CurrentView != null)
			{
				if (CurrentView.IsSectionBoxActive)
				{
					var cSectionBox = CurrentView.GetSectionBox();

					m_bBoundingBoxChanged = DocumentCache.GetInstance()
						.UpdateBoundingBox(this.m_documentStack.Peek(), cSectionBox);
				}
				else
				{
					m_bBoundingBoxChanged = DocumentCache.GetInstance().UpdateBoundingBox(m_documentStack.Peek(), null);
				}
			}

			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// Creates camera items for non-template 3D views: all of them outside Update state; in
		/// Update state only views that were pending or share a name with a camera element seen in
		/// this run.
		/// </summary>
		public void OnViewEnd(ElementId elementId)
		{
			try
			{
				var hViewCollector = new FilteredElementCollector(this.m_documentStack.Peek()).OfClass(typeof(View3D));
				bool bExportView = false;

				foreach (View3D hView in hViewCollector)
				{
					if (hView.IsTemplate)
					{
						continue;
					}

					if (m_hSceneExporter.GetState() != SceneExporter.ExportState.Update)
					{
						bExportView = true;
					}
					else if (EventManager.RemovePendingElement(m_documentStack.Peek(), hView.Id.IntegerValue))
					{
						bExportView = true;
					}
					else
					{
						bExportView = false;

						foreach (ElementId cCameraId in CameraElementIds)
						{
							Element hCamera = m_documentStack.Peek().GetElement(cCameraId);

							if (hCamera != null && (hCamera.Name == hView.Name || hCamera.Name == hView.ViewName))
							{
								bExportView = true;
								break;
							}
						}
					}

					if (!bExportView)
					{
						continue;
					}

					long iViewGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Camera, hView.Id.IntegerValue, m_iNodeCounter);
					SceneElement hCameraNode = m_hSceneExporter.GetImporter().CreateItem(iViewGuid, hView.ViewName, null, string.Empty, SceneElement.ItemKind.Camera);

					// The active flag is set only without an attached exporter and when the
					// document was not synchronized; it marks the view this export ran on.
					if (exporter == null && !EventManager.WasSynchronized(m_documentStack.Peek()))
					{
						(hCameraNode as CameraNode).SetIsActive(hView.Id == elementId);
					}

					hCameraNode.SetIsHidden(false);
					hCameraNode.SetIsSelected(false);

					ViewOrientation3D hOrientation = hView.GetOrientation();
					// Builds the matrix from eye to eye plus forward, so the camera looks down its
					// negative Z column.
					Matrix hMatrix = GetGalleliaMat(hOrientation.EyePosition, hOrientation.EyePosition + hOrientation.ForwardDirection, hOrientation.UpDirection);
					hCameraNode.SetTransform(hMatrix);
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("MooExportContext:OnViewEnd", ex);
			}
		}

		/// <summary>
		/// Utility method for creating a gallelia matrix from the input data
		/// </summary>
		private Matrix GetGalleliaMat(XYZ origin, XYZ target, XYZ upDir)
		{
			var zDir = origin - target;
			zDir.Normalize();

			var yDir = upDir;

			var xDir = yDir.CrossProduct(zDir);
			xDir.Normalize();

			yDir.Normalize();

			var matrix = default(Matrix);

			matrix.set_Columns(0, new DalnoRo.Framework.MathLib.Vector4((float)xDir.X, (float)xDir.Y, (float)xDir.Z, 0f));
			matrix.set_Columns(1, new DalnoRo.Framework.MathLib.Vector4((float)yDir.X, (float)yDir.Y, (float)yDir.Z, 0f));
			matrix.set_Columns(2, new DalnoRo.Framework.MathLib.Vector4((float)zDir.X, (float)zDir.Y, (float)zDir.Z, 0f));
			matrix.set_Columns(3, new DalnoRo.Framework.MathLib.Vector4((float)origin.X, (float)origin.Y, (float)origin.Z, 1f));
			return matrix;
		}

		/// <summary>
		/// Decides per element whether to skip, ignore or export it, and for exported ones creates
		/// the scene item with its guid names; paths that return normally push one scene entry
		/// (possibly null) and one mesh cache, matching OnElementEnd's pops.
		/// </summary>
		public RenderNodeAction OnElementBegin(ElementId id)
		{
			int iSceneDepth = m_sceneElementStack.Count;
			m_iNodeCounter = m_iDocumentIndex;
			m_hCurrentMaterial = null;
			m_cCurrentMaterialId = ElementId.InvalidElementId;

			try
			{
				if(this.progressCallback != null)
				{
					this.progressCallback((float)m_iCompCount / m_iNumOfComps);
				}

				m_iCompCount++;

				long iCustomData = 0L;

				m_elementIdStack.Push(id);

				Element elem = m_documentStack.Peek().GetElement(id);

				// Registers both the element id and its type id against the element's key, so
				// either can be resolved back to this element.
				long iElementGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Element, id.IntegerValue, m_iNodeCounter);
				PackedKeyIndex.GetInstance().Register(id.IntegerValue, iElementGuid);
				PackedKeyIndex.GetInstance().Register(elem.GetTypeId().IntegerValue, iElementGuid);

				ICollection<ElementId> cSelectedIds = null;

				if (this.m_hExportSettings.ExportContent == ExportSettings.ExportContentKind.SelectedOnly)
				{
					cSelectedIds = m_selectedElementsStack.Peek();

					// Stacked wall members follow their owner
					if (elem is Wall hWall && hWall.IsStackedWallMember && cSelectedIds.Contains(hWall.StackedWallOwnerId))
					{
						cSelectedIds.Add(elem.Id);
					}
				}

				// Sun settings and imports are skipped, but null entries are still pushed so
				// OnElementEnd can pop.
				if (elem is SunAndShadowSettings)
				{
					m_sceneElementStack.Push(null);
					m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());
					return RenderNodeAction.Skip;
				}

				if (elem is ImportInstance)
				{
					m_sceneElementStack.Push(null);
					m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());
					return RenderNodeAction.Skip;
				}

				if (elem is RevitLinkInstance)
				{
					m_sceneElementStack.Push(null);
					m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());

					// Link instances get a null entry; OnLinkBegin builds the link's own root node
					// when linked files are included.
					return m_hExportSettings.GetIncludeLinkedFiles() ? RenderNodeAction.Proceed : RenderNodeAction.Skip;
				}

				// In Update state, an element already in the cache is skipped unless the section
				// box changed, its link is forced, or the element or its type is pending.
				if (!m_bForceExport && !m_bBoundingBoxChanged
					&& m_hSceneExporter.GetState() == SceneExporter.ExportState.Update
					&& DocumentCache.GetInstance().ContainsElement(m_hDocument, iElementGuid))
				{
					bool bIsPending = false;

					// Elements recorded as removed are treated as not pending and get skipped
					// here.
					if (!DocumentCache.GetInstance().ContainsRemovedElement(m_hDocument, iElementGuid))
					{
						bIsPending = EventManager.IsPendingElement(m_documentStack.Peek(), id.IntegerValue);

						if (!bIsPending && elem.GetTypeId() != ElementId.InvalidElementId)
						{
							bIsPending = EventManager.IsPendingElement(m_documentStack.Peek(), elem.GetTypeId().IntegerValue);
						}
					}

					// Unchanged element, already in the scene
					if (!bIsPending)
					{
						m_sceneElementStack.Push(null);
						m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());
						return RenderNodeAction.Skip;
					}
				}

				// Selected when not in SelectedOnly mode, inside an accepted root element, listed
				// in the selection, or in a group whose id is listed.
				bool bIsInSelection = this.m_hExportSettings.ExportContent != ExportSettings.ExportContentKind.SelectedOnly
					|| m_cRootElementId != ElementId.InvalidElementId
					|| cSelectedIds.Contains(elem.Id)
					|| (elem.GroupId != ElementId.InvalidElementId && cSelectedIds.Contains(m_documentStack.Peek().GetElement(elem.GroupId).Id));

				if (!bIsInSelection)
				{
					if (m_cLastIgnoredElement == ElementId.InvalidElementId)
					{
						m_cLastIgnoredElement = id;
					}
				}
				else
				{
					if (m_cRootElementId == ElementId.InvalidElementId)
					{
						m_cRootElementId = id;
					}

					if (RevitMaterialExporter.ShouldSkipElement(m_documentStack.Peek(), elem, m_hDocument.ActiveView, m_hExportSettings))
					{
						if (m_cLastIgnoredElement == ElementId.InvalidElementId)
						{
							m_cLastIgnoredElement = id;
						}

						// Elements rejected by ShouldSkipElement are marked deleted with
						// EventManager.
						EventManager.MarkElementAsDeleted(m_documentStack.Peek(), id.IntegerValue);
					}
					else
					{
						m_bIsHidden = false;
						m_bIsSelected = false;

						if (elem.Category != null && elem.Category.Id.IntegerValue == CameraCategoryId)
						{
							m_sceneElementStack.Push(null);
							m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());
							CameraElementIds.Add(elem.Id);

							return RenderNodeAction.Skip;
						}

						long iSourceGuid = 0L;
						long iSequenceId = 0L;
						// These start at zero and are filled below only for family instances or
						// elements with a category; values are written to the item twice, once as
						// zero and once after registration.
						long iNodeGuid = 0L;

						iElementGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Element, id.IntegerValue, m_iNodeCounter);

						SceneElement hSceneElement = m_hSceneExporter.GetImporter().CreateItem(iElementGuid, GetCurrentEntityName(), GetCurrentSceneElement(), string.Empty, SceneElement.ItemKind.Element);

						m_sceneElementStack.Push(hSceneElement);
						m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());

						hSceneElement.SetCustomData(iCustomData);
						hSceneElement.SetNodeGuid(iNodeGuid);
						hSceneElement.SetSequenceId(iSequenceId);
						hSceneElement.SetSourceGuid(iSourceGuid);
						hSceneElement.SetIsHidden(m_bIsHidden);
						hSceneElement.SetIsSelected(m_bIsSelected);

						string cJsonData = string.Empty;

						if (elem is FamilyInstance hFamilyInstance)
						{
							FamilySymbol hSymbol = hFamilyInstance.Symbol;
							Family hFamily = hSymbol.Family;

							if (m_hExportSettings.GetExportBimInfo())
							{
								if (hSymbol != null)
								{
									hSceneElement.SetParametersInfo(RevitMaterialExporter.GroupParametersByLabel(m_documentStack.Peek(), hSymbol.GetOrderedParameters()));
								}
								else
								{
									hSceneElement.SetParametersInfo(RevitMaterialExporter.GroupParametersByLabel(m_documentStack.Peek(), elem.GetOrderedParameters()));
								}
							}

							Document hDocument = m_documentStack.Peek();

							if (hDocument != null && m_hExportSettings.CollapseMode == ExportSettings.CollapseModeKind.None
								&& !CacheScenes.TryGetValue(hDocument.PathName, out string cSceneName)
								&& RevitMaterialExporter.TryGetFileName(hDocument.PathName, out cSceneName))
							{
								CacheScenes.Add(hDocument.PathName, cSceneName);
							}

							// Family instances use category, family and type as node, source and
							// sequence guids.
							iNodeGuid = m_hSceneExporter.RegisterGuidName(m_iDocumentIndex, hSymbol.Category.Id.IntegerValue, hSymbol.Category.Name);
							iSourceGuid = m_hSceneExporter.RegisterGuidName(m_iDocumentIndex, hFamily.Id.IntegerValue, hFamily.Name);

							Element hType = m_documentStack.Peek().GetElement(elem.GetTypeId());
							iSequenceId = m_hSceneExporter.RegisterGuidName(m_iDocumentIndex, hType.Id.IntegerValue, hType.Name);

							GetCurrentSceneElement().SetNodeGuid(iNodeGuid);
							GetCurrentSceneElement().SetSequenceId(iSequenceId);
							GetCurrentSceneElement().SetSourceGuid(iSourceGuid);
						}
						else
						{
							if (m_hExportSettings.GetExportBimInfo())
							{
								Element hType = elem.GetTypeId() != ElementId.InvalidElementId
									? m_documentStack.Peek().GetElement(elem.GetTypeId())
									: null;

								if (hType != null)
								{
									hSceneElement.SetParametersInfo(RevitMaterialExporter.GroupParametersByLabel(m_documentStack.Peek(), hType.GetOrderedParameters()));
								}
								else
								{
									hSceneElement.SetParametersInfo(RevitMaterialExporter.GroupParametersByLabel(m_documentStack.Peek(), elem.GetOrderedParameters()));
								}
							}

							if (elem.Category != null)
							{
								Document hDocument = m_documentStack.Peek();

								if (hDocument != null && m_hExportSettings.CollapseMode == ExportSettings.CollapseModeKind.None
									&& !CacheScenes.TryGetValue(hDocument.PathName, out string cSceneName)
									&& RevitMaterialExporter.TryGetFileName(hDocument.PathName, out cSceneName))
								{
									CacheScenes.Add(hDocument.PathName, cSceneName);
								}

								// Other elements use their category for node and source and the
								// element itself for sequence.
								iNodeGuid = m_hSceneExporter.RegisterGuidName(m_iDocumentIndex, elem.Category.Id.IntegerValue, elem.Category.Name);
								iSourceGuid = iNodeGuid;
								iSequenceId = m_hSceneExporter.RegisterGuidName(m_iDocumentIndex, elem.Id.IntegerValue, elem.Name);

								GetCurrentSceneElement().SetNodeGuid(iNodeGuid);
								GetCurrentSceneElement().SetSequenceId(iSequenceId);
								GetCurrentSceneElement().SetSourceGuid(iSourceGuid);
							}
						}

						hSceneElement.SetJsonData(cJsonData);

						// ByFamily groups by family (source guid), None by type or element
						// (sequence id); other modes keep custom data 0.
						if (m_hExportSettings.CollapseMode == ExportSettings.CollapseModeKind.ByFamily)
						{
							iCustomData = iSourceGuid;
						}
						else if (m_hExportSettings.CollapseMode == ExportSettings.CollapseModeKind.None)
						{
							iCustomData = iSequenceId;
						}

						GetCurrentSceneElement().SetCustomData(iCustomData);

						return RenderNodeAction.Proceed;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogException("MooExportContext:OnElementBegin", ex);

				// When the scene item was already pushed before the failure, it stays on the stack
				// for OnElementEnd and children proceed.
				if (m_sceneElementStack.Count > iSceneDepth)
				{
					return RenderNodeAction.Proceed;
				}
			}

			m_sceneElementStack.Push(null);
			m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());

			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// Clears the ignore and root markers when their element ends, moves this node's meshes
		/// into its scene item, then pops the three stacks pushed in OnElementBegin.
		/// </summary>
		public void OnElementEnd(ElementId id)
		{
			try
			{
				if(id == m_cLastIgnoredElement)
				{
					m_cLastIgnoredElement = ElementId.InvalidElementId;
				}

				if(m_cRootElementId == id)
				{
					m_cRootElementId = ElementId.InvalidElementId;
				}

				Dictionary<int, MeshBuilder> hMeshCache = m_meshCacheStack.Peek();

				if(hMeshCache.Count > 0 && GetCurrentSceneElement() != null)
				{
					List<MeshBuilder> hEntries = GetCurrentSceneElement().GetInstanceEntries();

					// Grows capacity by the cache size once instead of letting each Add resize it.
					if (hEntries.Capacity < hEntries.Count + hMeshCache.Count)
					{
						hEntries.Capacity = hEntries.Capacity + hMeshCache.Count;
					}

					foreach (var hMesh in hMeshCache)
					{
						hEntries.Add(hMesh.Value);
					}
				}

				hMeshCache.Clear();
			}
			catch (Exception ex)
			{
				Logger.LogException("MooExportContext:OnElementEnd", ex);
			}

			m_elementIdStack.Pop();
			m_sceneElementStack.Pop();
			m_meshCacheStack.Pop();

			// Clears the symbol so geometry of the next element is not dropped by OnPolymesh.
			m_cCurrentSymbolId = null;
		}

		public RenderNodeAction OnFaceBegin(FaceNode node)
		{
			return RenderNodeAction.Proceed;
		}

		public void OnFaceEnd(FaceNode node)
		{

		}

		/// <summary>
		/// Starting from zero, the first call yields -1, then -2, so each call returns a new
		/// negative key.
		/// </summary>
		private int NextGroupKey()
		{
			m_iGroupKeyCounter--;
			return m_iGroupKeyCounter;
		}

		/// <summary>
		/// Creates an Instance or Proxy item under the current scene item and picks its geometry
		/// group key, reusing an existing group's meshes when the key is known.
		/// </summary>
		public RenderNodeAction OnInstanceBegin(InstanceNode node)
		{
			m_iNodeCounter++;

			if (m_cLastIgnoredElement != ElementId.InvalidElementId)
			{
				// Inside an ignored element only a mesh cache is pushed, matching OnInstanceEnd's
				// ignored path that pops only that cache.
				m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());
				return RenderNodeAction.Skip;
			}

			var transform = node.GetTransform();
			m_transformStack.Push(transform);

			m_cCurrentSymbolId = node.GetSymbolId();

			int iGroupKey = m_cCurrentSymbolId.IntegerValue;

			// Instances cut by the view get their own geometry group
			BoundingBoxXYZ hViewBBox = GetCurrentElement().get_BoundingBox(CurrentView);

			if (hViewBBox != null)
			{
				BoundingBoxXYZ hModelBBox = GetCurrentElement().get_BoundingBox(null);

				if (hModelBBox != null)
				{
					BoundingBoxXYZ hCachedBBox = null;
					CacheBBoxes.TryGetValue(iGroupKey, out hCachedBBox);

					if (!hViewBBox.Min.IsAlmostEqualTo(hModelBBox.Min) || !hViewBBox.Max.IsAlmostEqualTo(hModelBBox.Max))
					{
						iGroupKey = NextGroupKey();
					}
					else if (hCachedBBox == null)
					{
						if (!CacheBBoxes.ContainsKey(iGroupKey))
						{
							CacheBBoxes.Add(iGroupKey, hModelBBox);
						}
					}
					else if (!(hCachedBBox.Max - hCachedBBox.Min).IsAlmostEqualTo(hModelBBox.Max - hModelBBox.Min))
					{
						iGroupKey = NextGroupKey();
					}
				}
			}

			Element hSymbol = m_documentStack.Peek().GetElement(m_cCurrentSymbolId);
			Parameter hParameter = null;

			if (hSymbol is FamilySymbol)
			{
				hParameter = hSymbol.get_Parameter(SubstitutionKeyParameter);
			}

			bool bIsSubstituted = hParameter != null && hParameter.HasValue;

			SceneElement hParent = GetCurrentSceneElement();
			long iInstanceGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Instance, GetCurrentInstanceId().IntegerValue, m_iNodeCounter);

			SceneElement hInstance = m_hSceneExporter.GetImporter().CreateItem(iInstanceGuid, node.NodeName, hParent, string.Empty,
				bIsSubstituted ? SceneElement.ItemKind.Proxy : SceneElement.ItemKind.Instance);

			// Guids and custom data are copied from the parent element's item, so instances group
			// like their element.
			hInstance.SetCustomData(hParent.GetCustomData());
			hInstance.SetNodeGuid(hParent.GetNodeGuid());
			hInstance.SetSourceGuid(hParent.GetSourceGuid());
			hInstance.SetSequenceId(hParent.GetSequenceId());
			hInstance.SetIsHidden(m_bIsHidden);
			hInstance.SetIsSelected(m_bIsSelected);
			hInstance.SetGroupKey(iGroupKey);
			hInstance.SetTransform(RevitMaterialExporter.ToMatrix(m_transformStack.Peek()));

			if (bIsSubstituted && m_hExportSettings.GetUseTelriroObjects())
			{
				hInstance.SetSubstitutionKey(hParameter.AsString());
			}

			m_sceneElementStack.Push(hInstance);
			m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());

			// With a known group, m_cCurrentSymbolId stays set and OnPolymesh drops this
			// instance's meshes; otherwise it is cleared so meshes are captured and stored in
			// OnInstanceEnd.
			if (m_hSceneExporter.GetNodeGroups().ContainsKey(iGroupKey))
			{
				// Reuse the geometry already exported for this group
				GetCurrentSceneElement().SetInstanceEntries(m_hSceneExporter.GetNodeGroups()[iGroupKey]);
			}
			else
			{
				m_cCurrentSymbolId = null;
			}

			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// Moves captured meshes into the instance item, registers them as a node group when they
		/// were built fresh, then pops the stacks pushed in OnInstanceBegin.
		/// </summary>
		public void OnInstanceEnd(InstanceNode node)
		{
			if (m_cLastIgnoredElement != ElementId.InvalidElementId)
			{
				m_meshCacheStack.Pop();
				return;
			}

			Dictionary<int, MeshBuilder> hMeshCache = m_meshCacheStack.Peek();

			if (hMeshCache.Count > 0 && GetCurrentSceneElement() != null)
			{
				List<MeshBuilder> hEntries = GetCurrentSceneElement().GetInstanceEntries();

				if (hEntries.Capacity < hEntries.Count + hMeshCache.Count)
				{
					hEntries.Capacity = hEntries.Capacity + hMeshCache.Count;
				}

				foreach (var hMesh in hMeshCache)
				{
					hEntries.Add(hMesh.Value);
				}

				hMeshCache.Clear();

				if (m_cCurrentSymbolId == null)
				{
					int iGroupKey = GetCurrentSceneElement().GetGroupKey();

					m_hSceneExporter.GetNodeGroups()[iGroupKey] = GetCurrentSceneElement().GetInstanceEntries();
					// Maps the group key to the element that produced the geometry, e.g. a
					// negative key back to its element id.
					m_hSceneExporter.GetRemapTable()[iGroupKey] = GetCurrentElement().Id.IntegerValue;
				}
			}

			m_cCurrentSymbolId = null;

			m_transformStack.Pop();
			m_sceneElementStack.Pop();
			m_meshCacheStack.Pop();
		}

		/// <summary>
		/// Creates a root node for a linked document, gives the link a stable document index,
		/// decides whether its elements must be forced into export, and pushes the linked document
		/// so lookups use it.
		/// </summary>
		public RenderNodeAction OnLinkBegin(LinkNode node)
		{
			if (!m_hExportSettings.GetIncludeLinkedFiles())
			{
				return RenderNodeAction.Skip;
			}

			m_transformStack.Push(Transform.Identity);

			Document hLinkedDocument = node.GetDocument();
			ElementId cLinkSymbolId = node.GetSymbolId();

			if (hLinkedDocument != null)
			{
				try
				{
					ElementId cLinkInstanceId = cLinkSymbolId;

					var hLinkCollector = new FilteredElementCollector(m_documentStack.Peek());
					hLinkCollector.OfClass(typeof(RevitLinkInstance));

					// Finds the top-level link instance whose type matches the node's symbol and
					// whose transform matches the node; otherwise the symbol id stands in as
					// instance id.
					foreach (RevitLinkInstance hLinkInstance in hLinkCollector)
					{
						var hLinkType = m_documentStack.Peek().GetElement(hLinkInstance.GetTypeId()) as RevitLinkType;

						if (hLinkType.GetParentId() == ElementId.InvalidElementId
							&& hLinkType.Id == cLinkSymbolId
							&& hLinkInstance.GetTransform().AlmostEqual(node.GetTransform()))
						{
							cLinkInstanceId = hLinkInstance.Id;
							break;
						}
					}

					Dictionary<int, int> cLinkIndices = null;

					// The first link sighting for this host takes the next index; a link already
					// listed reuses its stored index.
					m_iDocumentIndex++;

					if (!CacheLinkIndices.TryGetValue(m_hDocument, out cLinkIndices))
					{
						cLinkIndices = new Dictionary<int, int>();
						cLinkIndices.Add(cLinkInstanceId.IntegerValue, m_iDocumentIndex);
						CacheLinkIndices.Add(m_hDocument, cLinkIndices);
					}
					else if (cLinkIndices.TryGetValue(cLinkInstanceId.IntegerValue, out int iKnownIndex))
					{
						m_iDocumentIndex = iKnownIndex;
					}
					else
					{
						cLinkIndices.Add(cLinkInstanceId.IntegerValue, m_iDocumentIndex);
					}

					string cLinkSceneName = "Scene";

					if (!CacheScenes.TryGetValue(hLinkedDocument.PathName, out cLinkSceneName)
						&& RevitMaterialExporter.TryGetFileName(hLinkedDocument.PathName, out cLinkSceneName))
					{
						CacheScenes.Add(hLinkedDocument.PathName, cLinkSceneName);
					}

					long iLinkGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Link, cLinkInstanceId.IntegerValue, m_iDocumentIndex);

					m_bForceExport = m_bBoundingBoxChanged;

					// In Update state, a pending link instance or link type forces export of
					// everything inside it.
					if (!m_bBoundingBoxChanged && m_hSceneExporter.GetState() == SceneExporter.ExportState.Update)
					{
						bool bIsPending = EventManager.IsPendingElement(m_documentStack.Peek(), cLinkInstanceId.IntegerValue);

						if (!bIsPending)
						{
							bIsPending = EventManager.IsPendingElement(m_documentStack.Peek(), cLinkSymbolId.IntegerValue);
						}

						m_bForceExport |= bIsPending;
					}

					// Appends the document index, so "Site" with index 2 becomes "Site-2".
					cLinkSceneName = cLinkSceneName + "-" + m_iDocumentIndex;

					SceneElement hLinkNode = m_hSceneExporter.GetImporter().CreateItem(iLinkGuid, cLinkSceneName, null, string.Empty, SceneElement.ItemKind.Element);
					m_sceneElementStack.Push(hLinkNode);

					hLinkNode.SetIsVisible(true);
					hLinkNode.SetTransform(RevitMaterialExporter.ToMatrix(node.GetTransform()));

					m_meshCacheStack.Push(new Dictionary<int, MeshBuilder>());

					var hElementCollector = hLinkedDocument.ActiveView != null
						? new FilteredElementCollector(hLinkedDocument, hLinkedDocument.ActiveView.Id)
						: new FilteredElementCollector(hLinkedDocument);

					hElementCollector.WhereElementIsNotElementType();

					if (m_hExportSettings.ExportContent == ExportSettings.ExportContentKind.SelectedOnly)
					{
						// A selected link instance becomes the root, so all its elements count as
						// selected, and is forced.
						if (m_selectedElementsStack.Peek().Contains(cLinkInstanceId))
						{
							m_cRootElementId = cLinkInstanceId;
							m_bForceExport = true;
						}

						try
						{
							var cLinkSelection = new UIDocument(hLinkedDocument).Selection.GetElementIds();
							m_selectedElementsStack.Push(cLinkSelection);
						}
						catch (Exception)
						{
							m_selectedElementsStack.Push(new List<ElementId>());
						}
					}

					// Adds the linked document's element count to the progress divisor.
					m_iNumOfComps += hElementCollector.ToElements().Count;
				}
				catch (Exception ex)
				{
					Logger.LogException("MooExportContext:OnLinkBegin", ex);
				}
			}

			// Pushed even when the linked document is null, so OnLinkEnd's unconditional pop stays
			// balanced.
			m_documentStack.Push(hLinkedDocument);

			return RenderNodeAction.Proceed;
		}

		/// <summary>
		/// Undoes OnLinkBegin: pops the transform and document always, and the scene, mesh and
		/// selection entries only when the link had a document, mirroring the pushes.
		/// </summary>
		public void OnLinkEnd(LinkNode node)
		{
			if (!m_hExportSettings.GetIncludeLinkedFiles())
			{
				return;
			}

			if (m_cRootElementId == GetCurrentInstanceId())
			{
				m_cRootElementId = ElementId.InvalidElementId;
			}

			// Resets forcing to the section-box state, dropping link-specific forcing.
			m_bForceExport = m_bBoundingBoxChanged;

			try
			{
				m_transformStack.Pop();

				if (node.GetDocument() != null)
				{
					m_sceneElementStack.Pop();
					m_meshCacheStack.Pop();

					if (m_hExportSettings.ExportContent == ExportSettings.ExportContentKind.SelectedOnly)
					{
						m_selectedElementsStack.Pop();
					}
				}

				m_documentStack.Pop();
			}
			catch(Exception ex)
			{
				Logger.LogException("MooExportContext:OnLinkEnd", ex);
			}
		}

		/// <summary>
		/// Adds a light item under the current scene item with the node's transform; incrementing
		/// the counter keeps its key distinct.
		/// </summary>
		public void OnLight(LightNode node)
		{
			m_iNodeCounter++;

			long iLightGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Light, GetCurrentInstanceId().IntegerValue, m_iNodeCounter);

			SceneElement hLight = m_hSceneExporter.GetImporter().CreateItem(iLightGuid, node.NodeName, GetCurrentSceneElement(), string.Empty, SceneElement.ItemKind.Light);

			hLight.SetIsHidden(false);
			hLight.SetIsSelected(false);

			hLight.SetTransform(RevitMaterialExporter.ToMatrix(node.GetTransform()));
		}

		/// <summary>
		/// Adds an RPC as a Proxy item; with Telriro objects enabled its RPCTypeID asset value
		/// becomes the substitution key.
		/// </summary>
		public void OnRPC(RPCNode node)
		{
			m_iNodeCounter++;

			long iRpcGuid = PackedKeyIndex.GetInstance().Pack(PackedKeyIndex.EntityKind.Rpc, GetCurrentInstanceId().IntegerValue, m_iNodeCounter);

			var inst = m_hSceneExporter.GetImporter().CreateItem(iRpcGuid, node.NodeName, GetCurrentSceneElement(), string.Empty, SceneElement.ItemKind.Proxy);
			inst.SetIsHidden(false);
			inst.SetIsSelected(false);
			inst.SetTransform(RevitMaterialExporter.ToMatrix(node.GetTransform()));

			var asset = node.GetAsset();

			if (m_hExportSettings.GetUseTelriroObjects())
			{
				inst.SetSubstitutionKey(RevitMaterialExporter.DumpAsset(asset, "RPCTypeID"));
			}
		}

		/// <summary>
		/// Curves, polylines and points are skipped, so only polymesh geometry is exported.
		/// </summary>
		public RenderNodeAction OnCurve(CurveNode node)
		{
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

		public void OnText(TextNode data)
		{

		}
	}
}
