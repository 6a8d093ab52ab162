/*
 * Builds a C3DScene node tree from exported scene elements. CreateItem registers each element once
 * by guid, keeping parentless ones as top-level items and every new one in a pending list.
 * ApplyItems later names the scene root and asks each top-level item to append itself to the
 * scene, summing the counts they return. SyncNode creates or reuses a group node and an element
 * node under a given parent, caching both by key and setting GUIDs and collapse keys from the
 * current collapse mode. BeginGroup and EndGroup keep a stack of hidden group nodes, and
 * CreateCubeNode hangs hidden cube nodes under the group on top of that stack, with one cube-group
 * node per group id.
 */
namespace SceneImport {
    internal class SceneImporter {
        private string sourceName;
        private string rootName;
        private SceneExport.SceneExporter exporter;
        /// <summary>
        /// Top-level elements only: CreateItem adds an element here only when it has no parent, and
        /// ApplyItems walks just this list.
        /// </summary>
        private System.Collections.Generic.List<SceneExport.SceneElement> items;
        /// <summary>
        /// Every element newly made by CreateItem, whether parented or not; HasPendingItems checks
        /// their content.
        /// </summary>
        private System.Collections.Generic.List<SceneExport.SceneElement> pendingItems;
        private DalnoRo.Framework.Gallelia.C3DScene scene;
        /// <summary>
        /// Group nodes opened by BeginGroup for visible elements; CreateCubeNode attaches under the
        /// top entry, so a matching BeginGroup has to come first.
        /// </summary>
        private System.Collections.Generic.Stack<DalnoRo.Framework.Gallelia.C3DSceneNode> nodeStack;
        /// <summary>
        /// One hidden cube-group node per group id, with a counter used to name its cubes; any
        /// entry here makes HasPendingItems return false.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, SceneImporter.NodeEntry> cubeGroups;
        /// <summary>
        /// Group nodes made by SyncNode, keyed by the full 64-bit group key, so one group node is
        /// shared by every element synced with that key.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, DalnoRo.Framework.Gallelia.C3DSceneNode> groupNodes;
        /// <summary>
        /// Element nodes made by SyncNode, keyed by node key; a later call with the same key gets
        /// the cached node back.
        /// </summary>
        internal System.Collections.Generic.Dictionary<long, DalnoRo.Framework.Gallelia.C3DSceneNode> NodesByKey;
        internal System.Collections.Generic.Dictionary<SceneExport.SceneElement, DalnoRo.Framework.Gallelia.C3DSceneNode> NodesByElement;
        /// <summary>
        /// Read by SyncNode only when it creates nodes, so it should be set before syncing; nodes
        /// made earlier keep the collapse keys they already got.
        /// </summary>
        private JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind collapseMode;
        /// <summary>
        /// Lookup that makes CreateItem return the same element for a repeated guid.
        /// </summary>
        private System.Collections.Generic.Dictionary<long, SceneExport.SceneElement> itemsById;
        internal static SceneImporter Instance;

        /// <summary>
        /// Starts with empty lists, stack and dictionaries; the collapse mode keeps its default
        /// enum value until SetCollapseMode is called, and the source and root names stay null
        /// until set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SceneImporter(SceneExport.SceneExporter exporter, DalnoRo.Framework.Gallelia.C3DScene scene) {
            SetExporter(exporter);
            SetScene(scene);
            SetItems(new System.Collections.Generic.List<SceneExport.SceneElement>());
            SetPendingItems(new System.Collections.Generic.List<SceneExport.SceneElement>());
            nodeStack = new System.Collections.Generic.Stack<DalnoRo.Framework.Gallelia.C3DSceneNode>();
            cubeGroups = new System.Collections.Generic.Dictionary<int, SceneImporter.NodeEntry>();
            groupNodes = new System.Collections.Generic.Dictionary<long, DalnoRo.Framework.Gallelia.C3DSceneNode>();
            NodesByKey = new System.Collections.Generic.Dictionary<long, DalnoRo.Framework.Gallelia.C3DSceneNode>();
            NodesByElement = new System.Collections.Generic.Dictionary<SceneExport.SceneElement, DalnoRo.Framework.Gallelia.C3DSceneNode>();
            itemsById = new System.Collections.Generic.Dictionary<long, SceneExport.SceneElement>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string GetSourceName() {
            return sourceName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetSourceName(string value) {
            sourceName = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string GetRootName() {
            return rootName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetRootName(string value) {
            rootName = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private SceneExport.SceneExporter GetExporter() {
            return exporter;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetExporter(SceneExport.SceneExporter value) {
            exporter = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal System.Collections.Generic.List<SceneExport.SceneElement> GetItems() {
            return items;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetItems(System.Collections.Generic.List<SceneExport.SceneElement> value) {
            items = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal System.Collections.Generic.List<SceneExport.SceneElement> GetPendingItems() {
            return pendingItems;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetPendingItems(System.Collections.Generic.List<SceneExport.SceneElement> value) {
            pendingItems = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.Gallelia.C3DScene GetScene() {
            return scene;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetScene(DalnoRo.Framework.Gallelia.C3DScene value) {
            scene = value;
        }

        /// <summary>
        /// Returns the element node for nodeKey, building a group node between it and parent when
        /// the keys differ. Both keys are split into a low 32-bit half and a high 32-bit half for
        /// packing: for 0x0000000500000007 the low half is 7 and the high half is 5.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.Gallelia.C3DSceneNode SyncNode(DalnoRo.Framework.Gallelia.C3DSceneNode parent, long groupKey, long nodeKey) {
            DalnoRo.Framework.Gallelia.C3DSceneNode groupNode = null;
            DalnoRo.Framework.Gallelia.C3DSceneNode node = null;
            // Equal keys mean the element is its own group, so its node goes straight under parent
            // and no group node or group collapse key is made on parent.
            if (groupKey == nodeKey) {
                groupNode = parent;
            } else if (!groupNodes.TryGetValue(groupKey, out groupNode)) {
                // A new group node sits under parent and is cached by its group key, so later
                // elements of the same group reuse it whatever parent they pass.
                groupNode = GetScene().CreateChildNode(parent);
                groupNode.Create3DGroupObject();
                string groupName = GetExporter().GetGuidName(groupKey);
                groupNode.SetName(groupName);
                groupNodes.Add(groupKey, groupNode);
                // The group GUID packs kind Group with the low half as the first id and the high
                // half as the second, and is set relative to parent's GUID.
                groupNode.SetObjectGUID(parent.GetObjectGUID(), ComposeGuid(PackedKeys.PackedKeyIndex.GetInstance(), PackedKeys.PackedKeyIndex.EntityKind.Group, (int)(groupKey & uint.MaxValue), (int)(groupKey >> 32)), false);
                // In both group collapse modes the group node carries the group name and key, the
                // same pair its element nodes get below.
                if (collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroup
                    || collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroupHierarchy) {
                    groupNode.SetCollapseKey(groupName, groupKey);
                }
            }
            // The group step above has already run, so a call for a cached element can still
            // create a group node; the cached element is returned as is even if this call names a
            // different parent or group, so the first call decides where it sits.
            if (NodesByKey.TryGetValue(nodeKey, out node)) {
                return node;
            }
            node = GetScene().CreateChildNode(groupNode);
            node.Create3DGroupObject();
            string nodeName = GetExporter().GetGuidName(nodeKey);
            node.SetName(nodeName);
            NodesByKey.Add(nodeKey, node);
            // Packed like the group GUID but with kind Element, relative to the group node's GUID,
            // or to parent's GUID when the keys were equal.
            node.SetObjectGUID(groupNode.GetObjectGUID(), PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Element, (int)(nodeKey & uint.MaxValue), (int)(nodeKey >> 32)), false);
            // Group modes give the element its group's name and key, ByElement gives it its own
            // name and key, and any other mode sets no collapse key.
            if (collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroup
                || collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroupHierarchy) {
                node.SetCollapseKey(GetExporter().GetGuidName(groupKey), groupKey);
            } else if (collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByElement) {
                node.SetCollapseKey(nodeName, nodeKey);
            }
            return node;
        }

        /// <summary>
        /// Adds a hidden cube of the given size under the cube-group node for groupId, which sits
        /// under the current top of nodeStack. Peek throws InvalidOperationException when no group
        /// is open, and a null top returns null with nothing created.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.Gallelia.C3DSceneNode CreateCubeNode(float sizeX, float sizeY, float sizeZ, int groupId, long guid, string jsonData) {
            SceneImporter.NodeEntry cubeGroup = null;
            if (nodeStack.Peek() == null) {
                return null;
            }
            // The cube-group node is made once per groupId, under whichever group is on top at
            // that moment; later cubes with the same id go under it even if another group is now
            // on top. Its GUID packs kind CubeGroup with groupId and 0.
            if (!cubeGroups.TryGetValue(groupId, out cubeGroup)) {
                cubeGroup = new SceneImporter.NodeEntry();
                cubeGroup.Node = (DalnoRo.Framework.Gallelia.C3DSceneNode)CreateChildNode(GetScene(), nodeStack.Peek());
                cubeGroup.Node.SetObjectGUID(nodeStack.Peek().GetObjectGUID(), PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.CubeGroup, groupId, 0), false);
                cubeGroup.Node.MarkAsHidden(true);
                cubeGroup.Node.Create3DGroupObject();
                cubeGroup.Node.SetName(GetExporter().GetGuidName(groupId));
                cubeGroups.Add(groupId, cubeGroup);
            }
            // Every call creates a new cube node; nothing is reused for a repeated guid.
            DalnoRo.Framework.Gallelia.C3DSceneNode cubeNode = GetScene().CreateChildNode(cubeGroup.Node);
            cubeNode.MarkAsHidden(true);
            // The cube takes the caller's guid unpacked, relative to its cube-group node's GUID.
            SetObjectGuid(cubeNode, GetObjectGuid(cubeGroup.Node), guid, false);
            cubeNode.SetJsonData(jsonData);
            // Names count per group from zero: the first cube of a group is cube_0 and the next
            // cube_1, since Counter starts at 0 and is bumped after naming.
            cubeNode.SetName(string.Concat("cube_", cubeGroup.Counter));
            cubeGroup.Counter++;
            // The float sizes widen to double for CreateCube.
            CreateCube(cubeNode, sizeX, sizeY, sizeZ);
            return cubeNode;
        }

        /// <summary>
        /// Opens a hidden group node under the scene root, named after the item, and makes it the
        /// parent for later CreateCubeNode calls. Invisible items push nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void BeginGroup(SceneExport.SceneElement item) {
            if (!item.GetIsVisible()) {
                return;
            }
            DalnoRo.Framework.Gallelia.C3DSceneNode root = (DalnoRo.Framework.Gallelia.C3DSceneNode)GetRootNode(GetScene());
            DalnoRo.Framework.Gallelia.C3DSceneNode groupNode = GetScene().CreateChildNode(root);
            SetNodeName(groupNode, GetItemName(item));
            groupNode.MarkAsHidden(true);
            groupNode.Create3DGroupObject();
            nodeStack.Push(groupNode);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void EndGroup(SceneExport.SceneElement item) {
            // Pops only for visible items, mirroring BeginGroup; the item's visibility has to stay
            // the same between the two calls for the stack to stay in step.
            if (item.GetIsVisible()) {
                nodeStack.Pop();
            }
        }

        /// <summary>
        /// Names the scene root from GetRootName, then lets each top-level item append itself to
        /// the scene with a null third argument, returning the sum of their counts; an empty item
        /// list gives 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int ApplyItems(SceneExport.SceneExporter exporter, bool exportVegetation, bool resolveParent) {
            ((DalnoRo.Framework.Gallelia.C3DSceneNode)GetRootNode(GetScene())).SetName(GetRootName());
            int count = 0;
            foreach (SceneExport.SceneElement item in GetItems()) {
                count += item.AppendToScene(exporter, GetScene(), null, resolveParent);
            }
            return count;
        }

        /// <summary>
        /// A known guid returns the existing element without checking name, parent, data or kind,
        /// so the first call fixes all of them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SceneExport.SceneElement CreateItem(long guid, string name, SceneExport.SceneElement parent, string jsonData, SceneExport.SceneElement.ItemKind kind) {
            SceneExport.SceneElement item = null;
            if (itemsById.TryGetValue(guid, out item)) {
                return item;
            }
            // Light, Camera and Dummy get their own element types; every other kind becomes a
            // group entry.
            if (kind == SceneExport.SceneElement.ItemKind.Light) {
                item = new SceneLights.LightItem(GetExporter(), guid, name, jsonData);
            } else if (kind == SceneExport.SceneElement.ItemKind.Camera) {
                item = new TelriRo.CameraNodes.CameraNode(GetExporter(), guid, name, jsonData);
            } else if (kind == SceneExport.SceneElement.ItemKind.Dummy) {
                item = new SceneObjects.DummySceneObject(GetExporter(), guid, name, jsonData);
            } else {
                item = new GroupObjectFactories.GroupObjectEntry(GetExporter(), guid, name, jsonData);
            }
            item.SetParent(parent);
            // Only parentless elements become top-level items for ApplyItems; parented ones are
            // kept only in the id map and the pending list.
            if (parent == null) {
                GetItems().Add(item);
            }
            // Add cannot hit a duplicate here because the guid was checked at the top.
            itemsById.Add(guid, item);
            GetPendingItems().Add(item);
            return item;
        }

        /// <summary>
        /// Returns true only when no cube group has been made and every pending element reports no
        /// content; with neither cube groups nor pending elements it returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool HasPendingItems() {
            // Any cube group, even one holding only hidden cubes, makes the result false before
            // the pending elements are looked at.
            if (cubeGroups != null && cubeGroups.Count > 0) {
                return false;
            }
            foreach (SceneExport.SceneElement item in GetPendingItems()) {
                if (!item.HasNoContent()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Affects only nodes that SyncNode creates after this call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetCollapseMode(JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind value) {
            collapseMode = value;
        }

        /// <summary>
        /// These two static accessors only read Instance; neither creates it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsInstanceNull() {
            return Instance == null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static SceneImporter GetInstance() {
            return Instance;
        }

        /// <summary>
        /// Static helpers from here down take object arguments and cast them, so an argument of the
        /// wrong type throws InvalidCastException at run time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetScaleFactor(object scene, float scale) {
            ((DalnoRo.Framework.Gallelia.C3DScene)scene).SetScaleFactor(scale);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long ComposeGuid(object keyIndex, PackedKeys.PackedKeyIndex.EntityKind kind, int elementId, int index) {
            return ((PackedKeys.PackedKeyIndex)keyIndex).Pack(kind, elementId, index);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetKeyIndex() {
            return PackedKeys.PackedKeyIndex.GetInstance();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CreateChildNode(object scene, object parent) {
            return ((DalnoRo.Framework.Gallelia.C3DScene)scene).CreateChildNode((DalnoRo.Framework.Gallelia.C3DSceneNode)parent);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long GetObjectGuid(object node) {
            return ((DalnoRo.Framework.Gallelia.C3DSceneNode)node).GetObjectGUID();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetObjectGuid(object node, long parentGuid, long guid, bool known) {
            ((DalnoRo.Framework.Gallelia.C3DSceneNode)node).SetObjectGUID(parentGuid, guid, known);
        }

        /// <summary>
        /// Returns the cube object typed as object; CreateCubeNode ignores it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CreateCube(object node, double x, double y, double z) {
            return ((DalnoRo.Framework.Gallelia.C3DSceneNode)node).Create3DCubeObject(x, y, z);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRootNode(object scene) {
            return ((DalnoRo.Framework.Gallelia.C3DScene)scene).GetRoot();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetItemName(object item) {
            return ((SceneExport.SceneElement)item).GetName();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNodeName(object node, object name) {
            ((DalnoRo.Framework.Gallelia.C3DSceneNode)node).SetName((string)name);
        }

        /// <summary>
        /// Per-group record for CreateCubeNode: the hidden cube-group node and the count of cubes
        /// already placed under it, which sets the next cube's name.
        /// </summary>
        internal class NodeEntry {
            public DalnoRo.Framework.Gallelia.C3DSceneNode Node;
            public int Counter;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public NodeEntry() {
            }
        }
    }
}
