/*
 * Collects material bindings and importer items into a scene, then writes that scene through a
 * ResourceCleaner opened on the given path, either as a whole file (Save) or as an incremental
 * update (BeginSync, Synch, EndSync). Save and Synch both apply the materials and items first,
 * instantiate geometry, pass the scene to sceneIo, and then delete the importer's scene and set it
 * to null. After either call the importer holds no scene. BeginSync records whether the receiver
 * needs a full export. Names registered with RegisterGuidName supply the group names when Save
 * collapses by family.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using JalreBex.BelneTo.Revit;
using static JalreBex.BelneTo.Revit.ExportSettings;
using DalnoRo.Framework.Gallelia;
using SceneGeometry;
using SceneImport;
using SceneMaterials;

namespace SceneExport
{
	internal partial class SceneExporter
	{
		/// <summary>
		/// Custom-data key passed to every collapse call here, so collapsed nodes are tagged and
		/// filtered under the same key.
		/// </summary>
		public static readonly uint CustomDataKey = 1380275785u;

		/// <summary>
		/// Static, so it is shared by all exporters; Synch sets it to the item count returned by
		/// ApplyToScene.
		/// </summary>
		internal static int SynchResult;
		
		/// <summary>
		/// Starts as FullExportRequired, the enum's default value, until BeginSync sets it.
		/// </summary>
		private ExportState state;

		private string scenePath;

		private Dictionary<int, MaterialBinding> materialBindings;

		private Dictionary<int, List<MeshBuilder>> nodeGroups;

		private Dictionary<int, int> remapTable;

		private SceneImporter importer;

		private Dictionary<string, string> attributes;

		/// <summary>
		/// Keyed by the 64-bit value built in RegisterGuidName; the first name registered for a key
		/// is kept.
		/// </summary>
		private Dictionary<long, string> guidNames;

		private ResourceCleaner sceneIo;

		internal enum ExportState { FullExportRequired, Update }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SceneExporter(string path)
		{
			SetScenePath(path);
			SetMaterialBindings(new Dictionary<int, MaterialBinding>());
			SetNodeGroups(new Dictionary<int, List<MeshBuilder>>());
			SetAttributes(new Dictionary<string, string>());
			guidNames = new Dictionary<long, string>();
			importer = new SceneImporter(this, new C3DScene());
			importer.SetRootName(System.IO.Path.GetFileNameWithoutExtension(path));
			sceneIo = new ResourceCleaner(path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ExportState GetState()
		{
			return state;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetScenePath()
		{
			return scenePath;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetScenePath(string value)
		{
			scenePath = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Dictionary<int, MaterialBinding> GetMaterialBindings()
		{
			return materialBindings;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetMaterialBindings(Dictionary<int, MaterialBinding> value)
		{
			materialBindings = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Dictionary<int, List<MeshBuilder>> GetNodeGroups()
		{
			return nodeGroups;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetNodeGroups(Dictionary<int, List<MeshBuilder>> value)
		{
			nodeGroups = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Dictionary<int, int> GetRemapTable()
		{
			return remapTable;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetRemapTable(Dictionary<int, int> value)
		{
			remapTable = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SceneImporter GetImporter()
		{
			return importer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Dictionary<string, string> GetAttributes()
		{
			return attributes;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetAttributes(Dictionary<string, string> value)
		{
			attributes = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void AddAttribute(string key, string value)
		{
			// A duplicate key is ignored, so the first value stays.
			if (!GetAttributes().ContainsKey(key))
			{
				GetAttributes().Add(key, value);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int Save(bool embedTextures, CollapseModeKind collapseMode, bool exportVeget, bool optimize)
		{
			// Parents are resolved for ByElement and None; for ByFamily and ByMaterial they are
			// not.
			bool resolveParent = collapseMode == CollapseModeKind.ByElement || collapseMode == CollapseModeKind.None;
			ApplyToScene(resolveParent, exportVeget);
			// Stays 2 if items are still pending or an exception is caught; otherwise it takes the
			// value from sceneIo.Save.
			int result = 2;
			CSceneExportOptions cSceneExportOptions = new CSceneExportOptions(default(CSceneExportOptions.SceneExportFlags));
			cSceneExportOptions.SetEmbeddedCustomData(embedTextures);
			try
			{
				// With pending items, nothing is written, but the scene is still deleted below.
				if (!GetImporter().HasPendingItems())
				{
					InstantiateGeometry();
					if (optimize)
					{
						GetImporter().GetScene().DoOptimisation();
					}
					if (collapseMode == CollapseModeKind.ByFamily)
					{
						// Collapses by the low 32 bits of each registered key, keeping one name
						// per low value. For example, keys (1<<32)|7 and (2<<32)|7 both map to 7,
						// and whichever entry the dictionary enumerates first supplies the name.
						List<int> list = new List<int>(guidNames.Count);
						List<string> list2 = new List<string>(guidNames.Count);
						HashSet<int> hashSet = new HashSet<int>();
						foreach (KeyValuePair<long, string> item in guidNames)
						{
							// Masking keeps the low word; casting it to int restores the low value
							// that was stored, so -1 comes back as -1.
							int num = (int)(item.Key & uint.MaxValue);
							if (!hashSet.Contains(num))
							{
								list.Add(num);
								list2.Add(item.Value);
								hashSet.Add(num);
							}
						}
						GetImporter().GetScene().CollapseSceneByFilter(CustomDataKey, list.ToArray(), list2.ToArray());
					}
					else if (collapseMode == CollapseModeKind.ByMaterial)
					{
						GetImporter().GetScene().CollapseByMaterial();
					}
					else if (collapseMode == CollapseModeKind.ByElement)
					{
						foreach (KeyValuePair<long, C3DSceneNode> item2 in importer.NodesByKey)
						{
							C3DSceneNode node = item2.Value;
							GetImporter().GetScene().CollapseNode(node, false, CustomDataKey);
						}
					}
					// Save makes hidden nodes visible before writing; Synch passes false instead.
					GetImporter().GetScene().ShowHiddenNodes(true);
					result = sceneIo.Save(GetImporter().GetScene(), cSceneExportOptions);
				}
			}
			catch (Exception e)
			{
				Logging.Logger.LogException("Save", e);
			}
			// This runs after success or a caught failure, so the scene is released in both cases.
			GetImporter().GetScene().Delete();
			GetImporter().SetScene(null);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal uint GetFileGuid()
		{
			return sceneIo.GetFileGUID();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetTexturePath()
		{
			return sceneIo.GetTMTexturePath();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ResourceCleaner.SenderError BeginSync(uint fileGuid, bool reset, ref long[] guids, ref long[] otherGuids, long sessionId, CollapseModeKind collapseMode, int port, bool useFullUV)
		{
			uint apiVersion = 2018u;
			int status = 0;
			ResourceCleaner.SenderError result = sceneIo.BeginSynch(sessionId, fileGuid, reset, ref guids, ref otherGuids, (int)collapseMode, apiVersion, ref status, port, useFullUV);
			state = ExportState.Update;
			// Only status 3 forces a full export; any other status leaves the state at Update.
			if (status == 3)
			{
				state = ExportState.FullExportRequired;
			}
			GetImporter().SetCollapseMode(collapseMode);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ResourceCleaner.SenderError EndSync()
		{
			return sceneIo.EndSynch();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int Synch(bool exportVeget, bool weld, bool optimize, long[] toDeleteGUIDs)
		{
			int result = 2;
			// Reset first, so the value stays 0 if ApplyToScene throws. That exception is not
			// inside the try.
			SynchResult = 0;
			SynchResult = ApplyToScene(true, exportVeget);
			GetImporter().GetScene().ShowHiddenNodes(false);
			try
			{
				InstantiateGeometry();
				result = sceneIo.Synch(GetImporter().GetScene(), weld, optimize, toDeleteGUIDs);
			}
			catch (Exception e)
			{
				Logging.Logger.LogException("Synch", e);
				// Unlike Save, a failed Synch returns 0, not 2.
				result = 0;
			}
			GetImporter().GetScene().Delete();
			GetImporter().SetScene(null);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InstantiateGeometry()
		{
			// Maps an instance key to the first geometry object seen for a group, so later nodes
			// of that group share it.
			Dictionary<long, C3DGeomObject> dictionary = new Dictionary<long, C3DGeomObject>();
			foreach (KeyValuePair<SceneElement, C3DSceneNode> item in GetImporter().NodesByElement)
			{
				// Only nodes whose local transform was shifted to the parent go on to instancing.
				bool shifted = GetImporter().GetScene().ShiftLocalTMToParent(item.Value);
				C3DSceneNode node = GetImporter().GetScene().CollapseNode(item.Value, shifted, CustomDataKey);
				if (node == null || !shifted || item.Key.GetChildCount() <= 0)
				{
					continue;
				}
				// The group key comes from the element's first child; zero or a negative value
				// means the node is not instanced.
				int groupKey = item.Key.GetChild(0).GetGroupKey();
				if (groupKey <= 0)
				{
					continue;
				}
				long guid = PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Instance, groupKey, 0);
				C3DGeomObject geomObject;
				// Later nodes of a group become instances of the stored geometry; the first node
				// registers its own geometry 0.
				if (dictionary.TryGetValue(guid, out geomObject))
				{
					GetImporter().GetScene().CreateObjectInstance(geomObject, node);
				}
				else
				{
					geomObject = node.GetGeomObject(0);
					dictionary.Add(guid, geomObject);
				}
				// Both the first node and later nodes of the group get the same instance key.
				node.SetInstanceGUID(guid);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Dispose()
		{
			sceneIo.Dispose();
			// Save, Synch and the sync calls all go through sceneIo, so the exporter cannot be
			// used after this.
			sceneIo = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int ApplyToScene(bool resolveParent, bool exportVeget)
		{
			// Materials are applied to the scene before the importer's items.
			foreach (MaterialBinding value in GetMaterialBindings().Values)
			{
				value.ApplyToScene(this, GetImporter().GetScene());
			}
			return GetImporter().ApplyItems(this, exportVeget, resolveParent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long RegisterGuidName(int high, int low, string name)
		{
			long num = high;
			num <<= 32;
			// The low value is cast to uint so its sign does not overwrite the high word. For
			// example, high 1 and low -1 give 0x1_FFFFFFFF.
			num |= (uint)low;
			if (!guidNames.TryGetValue(num, out var _))
			{
				guidNames.Add(num, name);
			}
			return num;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetGuidName(long guid)
		{
			if (guidNames.TryGetValue(guid, out var value))
			{
				return value;
			}
			// Returned for any key that was never registered.
			return "Default";
		}
	}
}
