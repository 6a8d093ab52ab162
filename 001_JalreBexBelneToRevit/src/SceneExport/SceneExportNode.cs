/*
 * Models a tree of export nodes, each holding a local transform, a list of scene items, state
 * flags and metadata, and writes that tree into a C3DScene. SetParent keeps the parent and child
 * lists in step, and ComputeWorldTransform walks those links up to the root. AppendToScene
 * recurses depth-first: it creates a scene node for this node and one per item, then passes the
 * created node to each child as its anchor, and sums how many scene nodes and objects were made.
 * Children that add nothing are pruned from the tree afterwards. Subclasses supply the scene
 * object through CreateBaseObject.
 */
using System.Collections.Generic;
using DalnoRo.Framework.MathLib;
using DalnoRo.Framework.Gallelia;

namespace SceneExport
{
    internal abstract class SceneExportNode
    {
        private long guid;
        private string name;
        private CustomDataKey dataKey;
        private Matrix transform;
        private List<SceneItem> items;
        private bool enabled;
        private bool selected;
        private int groupKey;
        private bool hidden;
        private SceneExportNode parent;
        private List<SceneExportNode> children;
        private long exportId;
        private long sourceGuid;
        private long layerMask;
        private long targetGuid;
        private Dictionary<string, string[]> parametersInfos;
        private string jsonData;
        private string substitutionKey;

        /// <summary>
        /// Called by AppendToScene once per newly created child node; the returned object receives
        /// the export id and counts as one created element.
        /// </summary>
        protected abstract C3DBaseObject CreateBaseObject(C3DSceneNode shapeNode);

        internal long GUID
        {
            get { return this.guid; }
            set { this.guid = value; }
        }

        internal string GetName()
        {
            return this.name;
        }

        internal void SetName(string value)
        {
            this.name = value;
        }

        private CustomDataKey GetDataKey()
        {
            return this.dataKey;
        }

        private void SetDataKey(CustomDataKey value)
        {
            this.dataKey = value;
        }

        internal Matrix GetTransform()
        {
            return this.transform;
        }

        internal void SetTransform(Matrix value)
        {
            this.transform = value;
        }

        /// <summary>
        /// Multiplies the parent's world matrix on the left of the local matrix, so for root R and
        /// child C the child's world transform is R * C. Each call walks the whole chain to the
        /// root.
        /// </summary>
        internal Matrix ComputeWorldTransform()
        {
            if (GetParent() == null)
            {
                return GetTransform();
            }
            return GetParent().ComputeWorldTransform() * GetTransform();
        }

        internal List<SceneItem> GetItems()
        {
            return this.items;
        }

        internal void SetItems(List<SceneItem> value)
        {
            this.items = value;
        }

        internal bool IsEnabled()
        {
            return this.enabled;
        }

        internal void SetEnabled(bool value)
        {
            this.enabled = value;
        }

        internal bool IsSelected()
        {
            return this.selected;
        }

        internal void SetSelected(bool value)
        {
            this.selected = value;
        }

        internal int GetGroupKey()
        {
            return this.groupKey;
        }

        internal void SetGroupKey(int value)
        {
            this.groupKey = value;
        }

        internal bool IsHidden()
        {
            return this.hidden;
        }

        internal void SetHidden(bool value)
        {
            this.hidden = value;
        }

        internal SceneExportNode GetParent()
        {
            return this.parent;
        }

        /// <summary>
        /// Keeps both sides of the link consistent by removing this node from the old parent's list
        /// before adding it to the new one. Setting the same parent again moves the node to the end
        /// of that parent's list.
        /// </summary>
        internal void SetParent(SceneExportNode value)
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

        private List<SceneExportNode> GetChildren()
        {
            return this.children;
        }

        private void SetChildren(List<SceneExportNode> value)
        {
            this.children = value;
        }

        internal long GetExportId()
        {
            return this.exportId;
        }

        internal void SetExportId(long value)
        {
            this.exportId = value;
        }

        internal long GetSourceGuid()
        {
            return this.sourceGuid;
        }

        internal void SetSourceGuid(long value)
        {
            this.sourceGuid = value;
        }

        internal long GetLayerMask()
        {
            return this.layerMask;
        }

        internal void SetLayerMask(long value)
        {
            this.layerMask = value;
        }

        internal long GetTargetGuid()
        {
            return this.targetGuid;
        }

        internal void SetTargetGuid(long value)
        {
            this.targetGuid = value;
        }

        internal Dictionary<string, string[]> GetParametersInfos()
        {
            return this.parametersInfos;
        }

        internal void SetParametersInfos(Dictionary<string, string[]> value)
        {
            this.parametersInfos = value;
        }

        internal string GetJsonData()
        {
            return this.jsonData;
        }

        internal void SetJsonData(string value)
        {
            this.jsonData = value;
        }

        internal string GetSubstitutionKey()
        {
            return this.substitutionKey;
        }

        internal void SetSubstitutionKey(string value)
        {
            this.substitutionKey = value;
        }

        internal int GetChildCount()
        {
            return GetChildren().Count;
        }

        /// <summary>
        /// An out-of-range index throws from the list indexer.
        /// </summary>
        internal SceneExportNode GetChildAt(int index)
        {
            return GetChildren()[index];
        }

        internal SceneExportNode(CustomDataKey key, long guid, string name, string jsonData)
        {
            // The child and item lists must exist before AppendToScene or SetParent on another
            // node touch them; both start empty with capacity 10. SetParent(null) does nothing
            // here because no parent is set yet.
            SetDataKey(key);
            SetJsonData(jsonData);
            this.GUID = guid;
            SetName(name);
            SetParent(null);
            SetChildren(new List<SceneExportNode>(10));
            SetItems(new List<SceneItem>(10));
            SetTransform(Matrix.Identity);
        }

        /// <summary>
        /// Returns the number of scene nodes and objects created for this subtree. A zero return
        /// tells the calling parent to drop this node from its children.
        /// </summary>
        internal int AppendToScene(CustomDataKey context, C3DScene scene, C3DSceneNode parentNode, bool isInstance)
        {
            int count = 0;
            // An empty group produces nothing, so it reports zero and gets pruned by its parent.
            if (this is GroupNode && GetChildren().Count == 0 && GetItems().Count == 0)
            {
                return count;
            }

            // Enabled nodes are exported only as a single hidden proxy and do not recurse into
            // their children. An enabled node without items yields zero.
            if (IsEnabled())
            {
                if (GetItems().Count <= 0)
                {
                    return count;
                }
                // Only the low 32 bits of the layer mask survive the cast; for example 0x100000005
                // becomes 5, and a mask with bit 31 set becomes negative.
                C3DSceneNode proxyNode = context.GetFactory().CreateProxyNode(1f, 1f, 1f, (int)(GetLayerMask() & 4294967295L), this.GUID, GetJsonData());
                proxyNode.MarkAsHidden(true);
                if (GetChildren().Count != 0)
                {
                    // The proxy takes its placement from the first child's world transform when
                    // children exist, otherwise from this node's own world transform.
                    proxyNode.SetNodeLocalTM(0, GetChildren()[0].ComputeWorldTransform());
                }
                else
                {
                    proxyNode.SetNodeLocalTM(0, ComputeWorldTransform());
                }
                count++;
                return count;
            }

            C3DSceneNode anchorNode = parentNode;
            // Only the first node below an instance boundary creates the instance node. isInstance
            // is cleared here and passed on to the children, so descendants attach under this node
            // instead of creating further instances.
            if (isInstance && (object)parentNode != null)
            {
                anchorNode = context.GetFactory().CreateInstanceNode(parentNode, GetTargetGuid(), GetSourceGuid());
                count++;
                isInstance = false;
            }
            // With no parent and no instance, the node hangs off the scene root.
            if ((object)anchorNode == null)
            {
                anchorNode = scene.GetRoot();
            }

            C3DSceneNode node = anchorNode;
            // When the anchor is already a custom part, no new child node is made and the anchor
            // itself is used as node. The transform and per-item metadata calls below then act on
            // the anchor.
            if (!SceneRegistry.GetInstance().IsCustomPart(anchorNode.GetObjectGUID()))
            {
                node = scene.CreateChildNode(anchorNode);
                node.MarkAsSelected(true);
                node.SetName(GetName());
                node.SetCollapseKey(anchorNode.GetCollapseKeyName(), anchorNode.GetCollapseKeyGuid());
                count++;
                C3DBaseObject baseObject = CreateBaseObject(node);
                count++;
                node.SetObjectGUID(anchorNode.GetObjectGUID(), this.GUID, SceneRegistry.GetInstance().IsCustomPart(this.GUID));
                if (GetJsonData() != string.Empty)
                {
                    node.SetJsonData(GetJsonData());
                }
                if (GetParametersInfos() != null)
                {
                    node.SetParametersInfos(GetParametersInfos());
                }
                if (!string.IsNullOrEmpty(GetSubstitutionKey()))
                {
                    node.SetSubstitutionKey(GetSubstitutionKey());
                }
                baseObject.SetIntCustomData(CustomDataKey.ExportIdKey, (int)(GetExportId() & 4294967295L));
                if (SceneRegistry.GetInstance().IsTracked(this.GUID))
                {
                    context.GetFactory().ExportedNodes.Add(this, node);
                }
            }

            // Nodes that carry children or items get identity, because their item nodes receive
            // the full world transform directly. A bare node keeps its local transform.
            if (GetChildren().Count != 0 || GetItems().Count != 0)
            {
                node.SetNodeLocalTM(0, Matrix.Identity);
            }
            else
            {
                node.SetNodeLocalTM(0, GetTransform());
            }

            foreach (SceneItem item in GetItems())
            {
                C3DSceneNode itemNode = scene.CreateChildNode(node);
                count++;
                itemNode.MarkAsSelected(true);
                // Item nodes take the world transform, not the local one. For parent P and local
                // L, the item sits at P * L while node itself was set to identity.
                itemNode.SetNodeLocalTM(0, ComputeWorldTransform());
                itemNode.SetCollapseKey(node.GetCollapseKeyName(), node.GetCollapseKeyGuid());
                C3DGeomObject geometry = item.GetGeometry();
                // A geometry already built for this item is shared as an object instance instead
                // of being rebuilt.
                if ((object)geometry != null)
                {
                    C3DGeomObject instance = scene.CreateObjectInstance(geometry, itemNode);
                    // The item's running index goes into the GUID and is then incremented, so each
                    // repeated use of the same item gets a distinct instance GUID.
                    long instanceGuid = SceneRegistry.GetInstance().MakeGuid(SceneRegistry.GuidKind.ItemInstance, node.GetObjectGUID(), item.GUID, item.GetIndex());
                    item.SetIndex(item.GetIndex() + 1);
                    // The name suffix is the low 16 bits of the GUID; for example 0x12345 gives
                    // 0x2345, which is 9029.
                    itemNode.SetName(item.GetName() + "_" + (instanceGuid & 65535L));
                    itemNode.SetObjectGUID(node.GetObjectGUID(), instanceGuid, false);
                    itemNode.SetInstanceGUID(item.GUID);
                    ((C3DBaseObject)instance).SetIntCustomData(CustomDataKey.ExportIdKey, (int)(GetExportId() & 4294967295L));
                }
                else
                {
                    // The item builds fresh geometry here. Only a successful build caches the
                    // geometry and node and sets the index to 1, so the next use of the item takes
                    // the instance branch. A failed build leaves the item to be rebuilt next time.
                    geometry = itemNode.Create3DGeomObject();
                    if (item.BuildGeometry(context, scene, geometry))
                    {
                        item.SetGeometry(geometry);
                        item.SetNode(itemNode);
                        item.SetIndex(1);
                    }
                    itemNode.SetName(item.GetName() + "_" + (item.GUID & 65535L));
                    itemNode.SetObjectGUID(node.GetObjectGUID(), item.GUID, false);
                    ((C3DBaseObject)geometry).SetIntCustomData(CustomDataKey.ExportIdKey, (int)(GetExportId() & 4294967295L));
                    itemNode.SetInstanceGUID(item.GUID);
                }

                // These metadata calls are repeated for every item. When node is a custom-part
                // anchor, the earlier block was skipped, so these calls are the only place node
                // receives this data.
                if (GetJsonData() != string.Empty)
                {
                    node.SetJsonData(GetJsonData());
                }
                if (GetParametersInfos() != null)
                {
                    node.SetParametersInfos(GetParametersInfos());
                }
                if (!string.IsNullOrEmpty(GetSubstitutionKey()))
                {
                    node.SetSubstitutionKey(GetSubstitutionKey());
                }
            }

            // Children that contribute nothing are collected and removed only after the loop,
            // because removing from GetChildren() while enumerating it would throw
            // InvalidOperationException.
            List<SceneExportNode> emptyChildren = new List<SceneExportNode>();
            emptyChildren.Capacity = GetChildren().Count;
            foreach (SceneExportNode child in GetChildren())
            {
                int added = child.AppendToScene(context, scene, node, isInstance);
                if (added != 0)
                {
                    count += added;
                }
                else
                {
                    emptyChildren.Add(child);
                }
            }

            foreach (SceneExportNode child in emptyChildren)
            {
                GetChildren().Remove(child);
            }

            return count;
        }

        /// <summary>
        /// Returns true only when neither this node nor any descendant holds an item; a null item
        /// list counts as empty. The recursion stops at the first node that has items.
        /// </summary>
        internal bool HasExportableChildren()
        {
            if (GetItems() != null && GetItems().Count > 0)
            {
                return false;
            }
            foreach (SceneExportNode child in GetChildren())
            {
                if (!child.HasExportableChildren())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Detaches a subtree that holds no items: its child and item lists are emptied and it is
        /// removed from its parent's child list. A subtree with any items is left untouched.
        /// </summary>
        internal void ClearHierarchy()
        {
            if (!HasExportableChildren())
            {
                return;
            }
            GetChildren().Clear();
            GetItems().Clear();
            if (this.parent != null)
            {
                this.parent.GetChildren().Remove(this);
            }
        }
    }
}
