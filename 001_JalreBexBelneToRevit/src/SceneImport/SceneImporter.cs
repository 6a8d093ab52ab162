namespace SceneImport {
    internal class SceneImporter {
        private string sourceName;
        private string rootName;
        private SceneExport.SceneExporter exporter;
        private System.Collections.Generic.List<SceneExport.SceneElement> items;
        private System.Collections.Generic.List<SceneExport.SceneElement> pendingItems;
        private DalnoRo.Framework.Gallelia.C3DScene scene;
        private System.Collections.Generic.Stack<DalnoRo.Framework.Gallelia.C3DSceneNode> nodeStack;
        private System.Collections.Generic.Dictionary<int, SceneImporter.NodeEntry> cubeGroups;
        private System.Collections.Generic.Dictionary<long, DalnoRo.Framework.Gallelia.C3DSceneNode> groupNodes;
        internal System.Collections.Generic.Dictionary<long, DalnoRo.Framework.Gallelia.C3DSceneNode> NodesByKey;
        internal System.Collections.Generic.Dictionary<SceneExport.SceneElement, DalnoRo.Framework.Gallelia.C3DSceneNode> NodesByElement;
        private JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind collapseMode;
        private System.Collections.Generic.Dictionary<long, SceneExport.SceneElement> itemsById;
        internal static SceneImporter Instance;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SceneImporter(SceneExport.SceneExporter a, DalnoRo.Framework.Gallelia.C3DScene e) {
            SetExporter(a);
            SetScene(e);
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
        internal void SetSourceName(string a) {
            sourceName = a;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string GetRootName() {
            return rootName;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetRootName(string a) {
            rootName = a;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private SceneExport.SceneExporter GetExporter() {
            return exporter;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetExporter(SceneExport.SceneExporter a) {
            exporter = a;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal System.Collections.Generic.List<SceneExport.SceneElement> GetItems() {
            return items;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetItems(System.Collections.Generic.List<SceneExport.SceneElement> a) {
            items = a;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal System.Collections.Generic.List<SceneExport.SceneElement> GetPendingItems() {
            return pendingItems;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetPendingItems(System.Collections.Generic.List<SceneExport.SceneElement> a) {
            pendingItems = a;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.Gallelia.C3DScene GetScene() {
            return scene;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetScene(DalnoRo.Framework.Gallelia.C3DScene a) {
            scene = a;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.Gallelia.C3DSceneNode SyncNode(DalnoRo.Framework.Gallelia.C3DSceneNode parent, long groupKey, long nodeKey) {
            DalnoRo.Framework.Gallelia.C3DSceneNode groupNode = null;
            DalnoRo.Framework.Gallelia.C3DSceneNode node = null;
            if (groupKey == nodeKey) {
                groupNode = parent;
            } else if (!groupNodes.TryGetValue(groupKey, out groupNode)) {
                groupNode = GetScene().CreateChildNode(parent);
                groupNode.Create3DGroupObject();
                string groupName = GetExporter().GetGuidName(groupKey);
                groupNode.SetName(groupName);
                groupNodes.Add(groupKey, groupNode);
                groupNode.SetObjectGUID(parent.GetObjectGUID(), ComposeGuid(PackedKeys.PackedKeyIndex.GetInstance(), PackedKeys.PackedKeyIndex.EntityKind.Group, (int)(groupKey & uint.MaxValue), (int)(groupKey >> 32)), false);
                if (collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroup
                    || collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroupHierarchy) {
                    groupNode.SetCollapseKey(groupName, groupKey);
                }
            }
            if (NodesByKey.TryGetValue(nodeKey, out node)) {
                return node;
            }
            node = GetScene().CreateChildNode(groupNode);
            node.Create3DGroupObject();
            string nodeName = GetExporter().GetGuidName(nodeKey);
            node.SetName(nodeName);
            NodesByKey.Add(nodeKey, node);
            node.SetObjectGUID(groupNode.GetObjectGUID(), PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.Element, (int)(nodeKey & uint.MaxValue), (int)(nodeKey >> 32)), false);
            if (collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroup
                || collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByGroupHierarchy) {
                node.SetCollapseKey(GetExporter().GetGuidName(groupKey), groupKey);
            } else if (collapseMode == JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind.ByElement) {
                node.SetCollapseKey(nodeName, nodeKey);
            }
            return node;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.Gallelia.C3DSceneNode CreateCubeNode(float a, float e, float j, int k, long l, string m) {
            SceneImporter.NodeEntry n = null;
            if (nodeStack.Peek() == null) {
                return null;
            }
            if (!cubeGroups.TryGetValue(k, out n)) {
                n = new SceneImporter.NodeEntry();
                n.Node = (DalnoRo.Framework.Gallelia.C3DSceneNode)CreateChildNode(GetScene(), nodeStack.Peek());
                n.Node.SetObjectGUID(nodeStack.Peek().GetObjectGUID(), PackedKeys.PackedKeyIndex.GetInstance().Pack(PackedKeys.PackedKeyIndex.EntityKind.CubeGroup, k, 0), false);
                n.Node.MarkAsHidden(true);
                n.Node.Create3DGroupObject();
                n.Node.SetName(GetExporter().GetGuidName(k));
                cubeGroups.Add(k, n);
            }
            DalnoRo.Framework.Gallelia.C3DSceneNode p = GetScene().CreateChildNode(n.Node);
            p.MarkAsHidden(true);
            SetNodeGuid(p, GetNodeGuid(n.Node), l, false);
            p.SetJsonData(m);
            p.SetName(string.Concat("cube_", n.Counter));
            n.Counter++;
            CreateCube(p, a, e, j);
            return p;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void BeginGroup(SceneExport.SceneElement a) {
            if (!a.GetIsVisible()) {
                return;
            }
            DalnoRo.Framework.Gallelia.C3DSceneNode k = (DalnoRo.Framework.Gallelia.C3DSceneNode)GetRootNode(GetScene());
            DalnoRo.Framework.Gallelia.C3DSceneNode j = GetScene().CreateChildNode(k);
            SetNodeName(j, GetItemName(a));
            j.MarkAsHidden(true);
            j.Create3DGroupObject();
            nodeStack.Push(j);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void EndGroup(SceneExport.SceneElement a) {
            if (a.GetIsVisible()) {
                nodeStack.Pop();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int ApplyItems(SceneExport.SceneExporter a, bool e, bool j) {
            ((DalnoRo.Framework.Gallelia.C3DSceneNode)GetRootNode(GetScene())).SetName(GetRootName());
            int k = 0;
            foreach (SceneExport.SceneElement m in GetItems()) {
                k += m.AppendToScene(a, GetScene(), null, j);
            }
            return k;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SceneExport.SceneElement CreateItem(long a, string e, SceneExport.SceneElement j, string k, SceneExport.SceneElement.ItemKind l) {
            SceneExport.SceneElement m = null;
            if (itemsById.TryGetValue(a, out m)) {
                return m;
            }
            if (l == SceneExport.SceneElement.ItemKind.Light) {
                m = new SceneLights.LightItem(GetExporter(), a, e, k);
            } else if (l == SceneExport.SceneElement.ItemKind.Camera) {
                m = new TelriRo.CameraNodes.CameraNode(GetExporter(), a, e, k);
            } else if (l == SceneExport.SceneElement.ItemKind.Dummy) {
                m = new SceneObjects.DummySceneObject(GetExporter(), a, e, k);
            } else {
                m = new GroupObjectFactories.GroupObjectEntry(GetExporter(), a, e, k);
            }
            m.SetParent(j);
            if (j == null) {
                GetItems().Add(m);
            }
            itemsById.Add(a, m);
            GetPendingItems().Add(m);
            return m;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool HasPendingItems() {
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetCollapseMode(JalreBex.BelneTo.Revit.ExportSettings.CollapseModeKind a) {
            collapseMode = a;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsInstanceNull() {
            return Instance == null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static SceneImporter GetInstance() {
            return Instance;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetScaleFactor(object a, float e) {
            ((DalnoRo.Framework.Gallelia.C3DScene)a).SetScaleFactor(e);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long ComposeGuid(object a, PackedKeys.PackedKeyIndex.EntityKind e, int j, int k) {
            return ((PackedKeys.PackedKeyIndex)a).Pack(e, j, k);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetGuidFactory() {
            return PackedKeys.PackedKeyIndex.GetInstance();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CreateChildNode(object a, object e) {
            return ((DalnoRo.Framework.Gallelia.C3DScene)a).CreateChildNode((DalnoRo.Framework.Gallelia.C3DSceneNode)e);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static long GetNodeGuid(object a) {
            return ((DalnoRo.Framework.Gallelia.C3DSceneNode)a).GetObjectGUID();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNodeGuid(object a, long e, long j, bool k) {
            ((DalnoRo.Framework.Gallelia.C3DSceneNode)a).SetObjectGUID(e, j, k);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object CreateCube(object a, double e, double j, double k) {
            return ((DalnoRo.Framework.Gallelia.C3DSceneNode)a).Create3DCubeObject(e, j, k);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRootNode(object a) {
            return ((DalnoRo.Framework.Gallelia.C3DScene)a).GetRoot();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetItemName(object a) {
            return ((SceneExport.SceneElement)a).GetName();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetNodeName(object a, object e) {
            ((DalnoRo.Framework.Gallelia.C3DSceneNode)a).SetName((string)e);
        }

        internal class NodeEntry {
            public DalnoRo.Framework.Gallelia.C3DSceneNode Node;
            public int Counter;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public NodeEntry() {
            }
        }
    }
}
