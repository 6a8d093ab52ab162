/*
 * Builds a tree of scene items, each with a local transform, child items and mesh builders, and
 * writes that tree into a C3DScene node hierarchy. AppendToScene walks the tree depth-first. For
 * each item it may first resync the parent node, then creates a node and a base object unless the
 * parent node already carries an element or instance key. It then adds one child node per mesh
 * builder, either instancing geometry the builder has already built or building it and caching it
 * on the builder. Children that add nothing are pruned from the tree after the walk, and
 * HasNoContent and Detach let callers drop subtrees with no mesh builders.
 */
using GroupObjectFactories;
using DalnoRo.Framework.MathLib;
using DalnoRo.Framework.Gallelia;
using SceneExport;
using PackedKeys;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SceneGeometry;

namespace SceneExport
{
	/// <summary>
	/// Subclasses supply only CreateBaseObject; tree bookkeeping, transforms and scene output are
	/// shared here.
	/// </summary>
	internal abstract class SceneElement
	{
		internal enum ItemKind { Element, Instance, Proxy, Light, Camera, Dummy }

		/// <summary>
		/// Every item starts as a root with an identity local transform and empty child and entry
		/// lists, so tree walks need no null checks unless a setter later stores null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SceneElement(SceneExporter exporter, long guid, string name, string jsonData)
		{
			this.exporter = exporter;
			this.transform = Matrix.Identity;
			this.name = name;
			this.jsonData = jsonData;
			this.GUID = guid;
			this.parent = null;
			this.children = new List<SceneElement>(10);
			this.instanceEntries = new List<MeshBuilder>(10);
		}

		internal long GUID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.guid;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.guid = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetName()
		{
			return this.name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetName(string value)
		{
			this.name = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private SceneExporter GetExporter()
		{
			return this.exporter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetExporter(SceneExporter value)
		{
			this.exporter = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Matrix GetTransform()
		{
			return this.transform;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetTransform(Matrix value)
		{
			this.transform = value;
		}

		/// <summary>
		/// Recurses up the parent chain and multiplies the parent's world matrix on the left of the
		/// local one, so for root, A and B the result is root.T * A.T * B.T; a root returns its
		/// local transform.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Matrix GetWorldTransform()
		{
			if (this.GetParent() != null)
			{
				return SceneElement.GetWorldTransformOf(this.GetParent()) * this.GetTransform();
			}
			return this.GetTransform();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal List<MeshBuilder> GetInstanceEntries()
		{
			return this.instanceEntries;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetInstanceEntries(List<MeshBuilder> value)
		{
			this.instanceEntries = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetIsHidden()
		{
			return this.isHidden;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetIsHidden(bool value)
		{
			this.isHidden = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetIsSelected()
		{
			return this.isSelected;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetIsSelected(bool value)
		{
			this.isSelected = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int GetGroupKey()
		{
			return this.groupKey;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetGroupKey(int value)
		{
			this.groupKey = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool GetIsVisible()
		{
			return this.isVisible;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetIsVisible(bool value)
		{
			this.isVisible = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SceneElement GetParent()
		{
			return this.parent;
		}

		/// <summary>
		/// Keeps both sides of the link in step: the item leaves the old parent's child list before
		/// joining the new one, so it never sits under two parents. Re-setting the same parent
		/// moves the item to the end of its siblings, and null detaches it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetParent(SceneElement value)
		{
			if (this.parent != null)
			{
				this.parent.GetChildren().Remove(this);
			}
			this.parent = value;
			if (this.parent != null)
			{
				this.parent.GetChildren().Add(this);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private List<SceneElement> GetChildren()
		{
			return this.children;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetChildren(List<SceneElement> value)
		{
			this.children = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long GetCustomData()
		{
			return this.customData;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetCustomData(long value)
		{
			this.customData = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long GetSourceGuid()
		{
			return this.sourceGuid;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSourceGuid(long value)
		{
			this.sourceGuid = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long GetSequenceId()
		{
			return this.sequenceId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSequenceId(long value)
		{
			this.sequenceId = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal long GetNodeGuid()
		{
			return this.nodeGuid;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetNodeGuid(long value)
		{
			this.nodeGuid = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Dictionary<string, string[]> GetParametersInfo()
		{
			return this.parametersInfo;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetParametersInfo(Dictionary<string, string[]> value)
		{
			this.parametersInfo = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetJsonData()
		{
			return this.jsonData;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetJsonData(string value)
		{
			this.jsonData = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal string GetSubstitutionKey()
		{
			return this.substitutionKey;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void SetSubstitutionKey(string value)
		{
			this.substitutionKey = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int GetChildCount()
		{
			return this.GetChildren().Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SceneElement GetChild(int index)
		{
			return this.GetChildren()[index];
		}

		/// <summary>
		/// Returns the number of scene nodes and objects created or synced for this item and its
		/// subtree; callers treat zero as "added nothing" and prune that child.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal int AppendToScene(SceneExporter exporter, C3DScene scene, C3DSceneNode parentNode, bool resolveParent)
		{
			int num = 0;
			// A group entry with neither children nor mesh builders adds nothing and returns zero.
			if (this is GroupObjectEntry && this.GetChildren().Count == 0 && this.GetInstanceEntries().Count == 0)
			{
				return num;
			}
			// A hidden item never visits its children. It gets at most one hidden unit-cube
			// placeholder, and only when it owns mesh builders, so it returns 1 or 0.
			if (this.GetIsHidden())
			{
				if (this.GetInstanceEntries().Count > 0)
				{
					// Only the low 32 bits of the sequence id are kept, so 0x1_0000_0005 becomes
					// 5, and values with bit 31 set turn negative after the cast.
					C3DSceneNode hiddenNode = exporter.GetImporter().CreateCubeNode(1f, 1f, 1f, (int)(this.GetSequenceId() & uint.MaxValue), this.GUID, this.GetJsonData());
					hiddenNode.MarkAsHidden(true);
					if (this.GetChildren().Count == 0)
					{
						hiddenNode.SetNodeLocalTM(0, this.GetWorldTransform());
					}
					else
					{
						// With children, the placeholder takes the first child's world transform
						// rather than this item's own.
						hiddenNode.SetNodeLocalTM(0, SceneElement.GetWorldTransformOf(this.GetChildren()[0]));
					}
					num++;
				}
				return num;
			}
			C3DSceneNode targetParent = parentNode;
			// The parent is resynced at most once per branch: clearing resolveParent here means
			// descendants receive false and reuse the synced node.
			if (resolveParent && parentNode != null)
			{
				targetParent = exporter.GetImporter().SyncNode(parentNode, this.GetNodeGuid(), this.GetSourceGuid());
				num++;
				resolveParent = false;
			}
			if (targetParent == null)
			{
				targetParent = scene.GetRoot();
			}
			C3DSceneNode node = targetParent;
			// If the target parent already carries an element or instance key, this item reuses
			// that node, node stays equal to targetParent, and no new node or base object is made.
			if (!((PackedKeyIndex)SceneElement.GetKeyIndex()).IsElementOrInstanceKey(targetParent.GetObjectGUID()))
			{
				node = scene.CreateChildNode(targetParent);
				node.MarkAsSelected(true);
				node.SetName(this.GetName());
				SceneElement.SetCollapseKey(node, SceneElement.GetCollapseKeyName(targetParent), targetParent.GetCollapseKeyGuid());
				num++;
				C3DBaseObject baseObject = this.CreateBaseObject(node);
				num++;
				// The flag passed along says whether this item's own GUID is itself an element or
				// instance key.
				SceneElement.SetObjectGuid(node, targetParent.GetObjectGUID(), this.GUID, PackedKeyIndex.GetInstance().IsElementOrInstanceKey(this.GUID));
				// A null JSON string still passes this test, because only the empty string is
				// filtered out.
				if (SceneElement.IsNameDifferent(this.GetJsonData(), string.Empty))
				{
					node.SetJsonData(this.GetJsonData());
				}
				if (this.GetParametersInfo() != null)
				{
					node.SetParametersInfos(this.GetParametersInfo());
				}
				if (!SceneElement.IsStringEmpty(this.GetSubstitutionKey()))
				{
					node.SetSubstitutionKey(this.GetSubstitutionKey());
				}
				SceneElement.SetIntCustomData(baseObject, SceneExporter.CustomDataKey, (int)(this.GetCustomData() & uint.MaxValue));
				// Only items whose GUID is an element key are recorded in the importer's
				// element-to-node map.
				if (PackedKeyIndex.GetInstance().IsElementKey(this.GUID))
				{
					exporter.GetImporter().NodesByElement.Add(this, node);
				}
			}
			// An item with children or mesh builders gets an identity node transform because the
			// entry nodes carry the world transform themselves. A leaf with its own node takes its
			// world transform, and a reused node is left untouched.
			if (SceneElement.CountChildren(this.GetChildren()) != 0 || SceneElement.CountInstanceEntries(this.GetInstanceEntries()) != 0)
			{
				SceneElement.SetNodeTransform(node, 0, SceneElement.GetIdentityMatrix());
			}
			else if (node != targetParent)
			{
				node.SetNodeLocalTM(0, this.GetWorldTransform());
			}
			// Each mesh builder gets its own child node placed at this item's world transform.
			foreach (MeshBuilder meshBuilder in this.GetInstanceEntries())
			{
				C3DSceneNode entryNode = scene.CreateChildNode(node);
				num++;
				entryNode.MarkAsSelected(true);
				entryNode.SetNodeLocalTM(0, this.GetWorldTransform());
				SceneElement.SetCollapseKey(entryNode, SceneElement.GetCollapseKeyName(node), node.GetCollapseKeyGuid());
				// Geometry already cached on the builder is instanced rather than rebuilt.
				C3DGeomObject geomObject = (C3DGeomObject)SceneElement.GetGeometry(meshBuilder);
				if (geomObject != null)
				{
					C3DGeomObject instance = scene.CreateObjectInstance(geomObject, entryNode);
					// The instance key packs the node's object GUID, the builder GUID and the
					// builder's running index. Incrementing the index afterwards gives every later
					// instance of the same builder a distinct key.
					long instanceGuid = PackedKeyIndex.GetInstance().PackWithFlags(PackedKeyIndex.EntityKind.Instance, node.GetObjectGUID(), meshBuilder.GUID, meshBuilder.GetIndex());
					meshBuilder.SetIndex(meshBuilder.GetIndex() + 1);
					// The name suffix is the low 16 bits of the instance key, e.g. 0x12345 & 65535
					// = 0x2345 = 9029.
					SceneElement.SetNodeName(entryNode, SceneElement.GetEntryName(meshBuilder) + "_" + (instanceGuid & 65535L));
					entryNode.SetObjectGUID(node.GetObjectGUID(), instanceGuid, false);
					entryNode.SetInstanceGUID(meshBuilder.GUID);
					instance.SetIntCustomData(SceneExporter.CustomDataKey, (int)(this.GetCustomData() & uint.MaxValue));
				}
				else
				{
					// This is the builder's first use. On success the geometry and node are cached
					// and the index is set to 1, so the next instance gets index 1. On failure
					// nothing is cached, so the next item using this builder tries to build again.
					geomObject = entryNode.Create3DGeomObject();
					if (meshBuilder.BuildGeometry(exporter, scene, geomObject))
					{
						SceneElement.SetGeometry(meshBuilder, geomObject);
						SceneElement.AttachNode(meshBuilder, entryNode);
						meshBuilder.SetIndex(1);
					}
					SceneElement.SetNodeName(entryNode, meshBuilder.GetLabel() + "_" + (meshBuilder.GUID & 65535L));
					entryNode.SetObjectGUID(node.GetObjectGUID(), meshBuilder.GUID, false);
					geomObject.SetIntCustomData(SceneExporter.CustomDataKey, (int)(this.GetCustomData() & uint.MaxValue));
					entryNode.SetInstanceGUID(meshBuilder.GUID);
				}
				// These writes go to the item's node, not to entryNode, and repeat once per mesh
				// builder; when the node was reused they overwrite the parent node's data.
				if (SceneElement.IsNameDifferent(this.GetJsonData(), string.Empty))
				{
					node.SetJsonData(this.GetJsonData());
				}
				if (this.GetParametersInfo() != null)
				{
					node.SetParametersInfos(this.GetParametersInfo());
				}
				if (!string.IsNullOrEmpty(this.GetSubstitutionKey()))
				{
					SceneElement.SetSubstitutionKeyOf(node, this.GetSubstitutionKey());
				}
			}
			// Children that added nothing are collected here and removed only after the loop,
			// because removing from a List while enumerating it with foreach throws
			// InvalidOperationException.
			List<SceneElement> list = new List<SceneElement>();
			list.Capacity = this.GetChildren().Count;
			foreach (SceneElement child in this.GetChildren())
			{
				// Each child hangs under this item's node and receives resolveParent, which is
				// already false if this item did the sync.
				int num2 = child.AppendToScene(exporter, scene, node, resolveParent);
				if (num2 == 0)
				{
					list.Add(child);
				}
				num += num2;
			}
			using (List<SceneElement>.Enumerator enumerator2 = list.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					SceneElement item = enumerator2.Current;
					this.GetChildren().Remove(item);
				}
			}
			return num;
		}

		/// <summary>
		/// Returns true when no item in this subtree owns a mesh builder. A null entry list counts
		/// as empty, and a leaf with no entries is empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool HasNoContent()
		{
			if (this.GetInstanceEntries() != null && this.GetInstanceEntries().Count > 0)
			{
				return false;
			}
			using (List<SceneElement>.Enumerator enumerator = this.GetChildren().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (!enumerator.Current.HasNoContent())
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Only an empty subtree is cleared and unlinked from its parent's child list. The parent
		/// field itself is not reset, so GetWorldTransform still composes through the former
		/// parent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void Detach()
		{
			if (this.HasNoContent())
			{
				this.GetChildren().Clear();
				this.GetInstanceEntries().Clear();
				if (this.parent != null)
				{
					this.parent.GetChildren().Remove(this);
				}
			}
		}

		/// <summary>
		/// These static helpers cast their object arguments to concrete types before delegating.
		/// Passing an argument of the wrong type throws InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Matrix GetWorldTransformOf(object element)
		{
			return ((SceneElement)element).GetWorldTransform();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Matrix MultiplyMatrices(Matrix left, Matrix right)
		{
			return left * right;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetKeyIndex()
		{
			return PackedKeyIndex.GetInstance();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCollapseKeyName(object node)
		{
			return ((C3DSceneNode)node).GetCollapseKeyName();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetCollapseKey(object node, object keyName, long keyGuid)
		{
			((C3DSceneNode)node).SetCollapseKey((string)keyName, keyGuid);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetObjectGuid(object node, long parentGuid, long objectGuid, bool flag)
		{
			((C3DSceneNode)node).SetObjectGUID(parentGuid, objectGuid, flag);
		}

		/// <summary>
		/// Compares the strings by ordinal value; AppendToScene uses it only to test JSON data
		/// against the empty string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsNameDifferent(object left, object right)
		{
			return (string)left != (string)right;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsStringEmpty(object value)
		{
			return string.IsNullOrEmpty((string)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetIntCustomData(object baseObject, uint key, int value)
		{
			((C3DBaseObject)baseObject).SetIntCustomData(key, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int CountChildren(object children)
		{
			return ((List<SceneElement>)children).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int CountInstanceEntries(object entries)
		{
			return ((List<MeshBuilder>)entries).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Matrix GetIdentityMatrix()
		{
			return Matrix.Identity;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetNodeTransform(object node, int index, Matrix matrix)
		{
			((C3DSceneNode)node).SetNodeLocalTM(index, matrix);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetGeometry(object meshBuilder)
		{
			return ((MeshBuilder)meshBuilder).GetGeomObject();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetGeometry(object meshBuilder, object geomObject)
		{
			((MeshBuilder)meshBuilder).SetGeomObject((C3DGeomObject)geomObject);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AttachNode(object meshBuilder, object node)
		{
			((MeshBuilder)meshBuilder).SetSceneNode((C3DSceneNode)node);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetNodeName(object node, object name)
		{
			((C3DSceneNode)node).SetName((string)name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEntryName(object meshBuilder)
		{
			return ((MeshBuilder)meshBuilder).GetLabel();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSubstitutionKeyOf(object node, object key)
		{
			((C3DSceneNode)node).SetSubstitutionKey((string)key);
		}

		/// <summary>
		/// Creates the type-specific object on a freshly created node. It is called once per node
		/// this item creates, and the result receives the low 32 bits of the custom data.
		/// </summary>
		protected abstract C3DBaseObject CreateBaseObject(C3DSceneNode node);

		private long guid;

		private string name;

		private SceneExporter exporter;

		private Matrix transform;

		/// <summary>
		/// Mesh builders for this item; each becomes one child node at export, and AppendToScene
		/// may advance their running index.
		/// </summary>
		private List<MeshBuilder> instanceEntries;

		private bool isHidden;

		private bool isSelected;

		private int groupKey;

		private bool isVisible;

		/// <summary>
		/// SetParent keeps the parent link and the parent's child list in step.
		/// </summary>
		private SceneElement parent;

		/// <summary>
		/// AppendToScene and Detach prune this list after export.
		/// </summary>
		private List<SceneElement> children;

		private long customData;

		private long sourceGuid;

		private long sequenceId;

		private long nodeGuid;

		private Dictionary<string, string[]> parametersInfo;

		private string jsonData;

		private string substitutionKey;
	}
}
