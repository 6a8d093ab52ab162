/*
 * Builds a tree of exported scene elements and turns it into nodes of a Gallelia C3DScene. Each
 * element keeps a local transform, a list of geometry entries and a parent link. SetParent keeps
 * the parent's child list in step, and GetWorldTransform multiplies transforms up the parent
 * chain. BuildNodes walks the tree depth first: it creates or reuses a scene node for the element,
 * adds one child node per entry (building geometry once and instancing it afterwards), recurses
 * into the children and then prunes children that produced nothing. Subclasses supply each new
 * node's base object through CreateBaseObject, and IsFullyResolved and Detach let callers
 * dismantle subtrees that hold no entries.
 */
using DalnoRo.Framework.MathLib;
using DalnoRo.Framework.Gallelia;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;
using System.Runtime.InteropServices;
using PackedKeys;


namespace SceneExport
{
    //! Abstract class to build hierarchy of exported nodes
    internal abstract class SceneElement
    {
        //! Unique node identifier
        private long guid;
        private string name;
        private FactoryContext context;
        /// <summary>
        /// Transform relative to the parent element; it starts as identity, and GetWorldTransform
        /// combines it with the transforms of the ancestors.
        /// </summary>
        private DalnoRo.Framework.MathLib.Matrix localTransform;
        /// <summary>
        /// Geometry entries of this element; BuildNodes gives each one its own child scene node.
        /// The constructor sets this to an empty list.
        /// </summary>
        private List<SceneEntry> entries;
        /// <summary>
        /// When set, BuildNodes emits only a hidden unit-cube placeholder for this element and does
        /// not descend into its children.
        /// </summary>
        private bool scaled;
        private bool locked;
        private int groupKey;
        private bool hidden;
        
        //! The parent node of this node
        private SceneElement parent;
        
        //! List of child nodes
        private List<SceneElement> children;
        /// <summary>
        /// Only its low 32 bits reach the scene, stored as int custom data under
        /// FactoryContext.CustomDataKey on base objects, instances and built geometry.
        /// </summary>
        private long customValue;
        /// <summary>
        /// Passed together with category to the importer's SyncNode when BuildNodes creates a
        /// linked node.
        /// </summary>
        private long group;
        /// <summary>
        /// Its low 32 bits become the int argument of the placeholder cube node for scaled
        /// elements.
        /// </summary>
        private long flags;
        private long category;
        /// <summary>
        /// Copied to the scene node by BuildNodes only when non-null.
        /// </summary>
        private Dictionary<string, string[]> parameters;
        /// <summary>
        /// Copied to the scene node unless it equals the empty string; it is also passed to
        /// placeholder cube nodes.
        /// </summary>
        private string jsonData;
        /// <summary>
        /// Set on the scene node only when it is neither null nor empty.
        /// </summary>
        private string substitutionKey;

        /// <summary>
        /// BuildNodes calls this once for each scene node it newly creates, after naming the node;
        /// the returned object receives custom data right away, so implementations must not return
        /// null.
        /// </summary>
        protected abstract DalnoRo.Framework.Gallelia.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Gallelia.C3DSceneNode node);
        
        /// <summary>
        /// BuildNodes checks this value with PackedKeyIndex.IsElementKey and IsElementOrInstanceKey
        /// to decide whether the node is registered per element and which flag SetObjectGUID
        /// receives.
        /// </summary>
        internal long GUID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this.guid;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.guid = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string GetName()
        {
            return this.name;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetName(string value)
        {
            this.name = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FactoryContext GetContext()
        {
            return this.context;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetContext(FactoryContext value)
        {
            this.context = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.MathLib.Matrix GetLocalTransform()
        {
            return this.localTransform;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetLocalTransform(DalnoRo.Framework.MathLib.Matrix value)
        {
            this.localTransform = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal DalnoRo.Framework.MathLib.Matrix GetWorldTransform()
        {
            // Recurses up to the root, so for root R, child C and grandchild G the grandchild gets
            // R*C*G. Nothing is cached, so each call costs one multiply per ancestor.
            if (GetParent() != null)
            {
                return GetParent().GetWorldTransform() * this.GetLocalTransform();
            }
            else
            {
                return this.GetLocalTransform();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal List<SceneEntry> GetEntries()
        {
            return this.entries;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetEntries(List<SceneEntry> value)
        {
            this.entries = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool IsScaled()
        {
            return this.scaled;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetScaled(bool value)
        {
            this.scaled = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool IsLocked()
        {
            return this.locked;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetLocked(bool value)
        {
            this.locked = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int GetGroupKey()
        {
            return this.groupKey;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetGroupKey(int value)
        {
            this.groupKey = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool IsHidden()
        {
            return this.hidden;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetHidden(bool value)
        {
            this.hidden = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SceneElement GetParent()
        {
            return this.parent;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetParent(SceneElement value)
        {
            // Unlinks from the old parent before linking to the new one, so the element sits in at
            // most one child list. Setting the same parent again removes and re-adds the element,
            // which moves it to the end of that list.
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

        /// <summary>
        /// The child list is private; it changes only through SetParent and through the pruning in
        /// BuildNodes and Detach.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<SceneElement> GetChildren()
        {
            return this.children;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetChildren(List<SceneElement> value)
        {
            this.children = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal long GetCustomValue()
        {
            return this.customValue;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetCustomValue(long value)
        {
            this.customValue = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal long GetGroup()
        {
            return this.group;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetGroup(long value)
        {
            this.group = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal long GetFlags()
        {
            return this.flags;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetFlags(long value)
        {
            this.flags = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal long GetCategory()
        {
            return this.category;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetCategory(long value)
        {
            this.category = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal Dictionary<string, string[]> GetParameters()
        {
            return this.parameters;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetParameters(Dictionary<string, string[]> value)
        {
            this.parameters = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string GetJsonData()
        {
            return this.jsonData;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetJsonData(string value)
        {
            this.jsonData = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string GetSubstitutionKey()
        {
            return this.substitutionKey;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void SetSubstitutionKey(string value)
        {
            this.substitutionKey = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int CountChildren()
        {
            return this.GetChildren().Count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SceneElement GetChild(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0..CountChildren()-1.
            return this.GetChildren()[index];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal SceneElement(FactoryContext context, long guid, string name, string jsonData)
        {
            // SetParent(null) finds no previous parent, so it only leaves parent null; the new
            // element starts as a detached root with an identity transform and empty lists of
            // capacity 10.
            this.SetContext(context);
            this.SetLocalTransform(DalnoRo.Framework.MathLib.Matrix.Identity);
            this.SetEntries(new List<SceneEntry>(10));
            this.SetChildren(new List<SceneElement>(10));
            this.SetParent(null);
            this.SetJsonData(jsonData);
            this.SetName(name);
            this.GUID = guid;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal int BuildNodes(FactoryContext context, DalnoRo.Framework.Gallelia.C3DScene scene, DalnoRo.Framework.Gallelia.C3DSceneNode parentNode, bool createLinked)
        {
            // The return value counts the scene nodes and objects created or synced by this call
            // and its descendants; a zero return makes the caller prune this element.
            int count = 0;
            // An empty root yields nothing and creates no node.
            if (this is SceneRootElement && this.GetChildren().Count == 0 && this.GetEntries().Count == 0)
            {
                return count;
            }

            // A scaled element stands in as a hidden 1x1x1 cube and skips its entries and children
            // entirely; with no entries it produces nothing, and its parent then prunes it.
            if (this.IsScaled())
            {
                if (this.GetEntries().Count <= 0)
                {
                    return count;
                }
                // The & 4294967295L keeps the low 32 bits and the int cast wraps them, so flags
                // 0xFFFFFFFF become -1.
                DalnoRo.Framework.Gallelia.C3DSceneNode placeholderNode = context.GetImporter().CreateCubeNode(
                    1f,
                    1f,
                    1f,
                    (int)(this.GetFlags() & 4294967295L),
                    this.GUID,
                    this.GetJsonData()
                );
                placeholderNode.MarkAsHidden(true);
                // The cube goes at the first child's world transform when there is a child, and
                // otherwise at this element's own world transform.
                if (this.GetChildren().Count != 0)
                {
                    placeholderNode.SetNodeLocalTM(0, this.GetChildren()[0].GetWorldTransform());
                }
                else
                {
                    placeholderNode.SetNodeLocalTM(0, this.GetWorldTransform());
                }
                // Counts as one created node, which keeps the parent from pruning this element.
                count++;
                return count;
            }

            DalnoRo.Framework.Gallelia.C3DSceneNode sourceNode = parentNode;
            // A linked copy of the parent node is synced once here; clearing createLinked stops
            // this element's descendants from syncing again.
            if (createLinked && parentNode != null)
            {
                sourceNode = context.GetImporter().SyncNode(parentNode, this.GetCategory(), this.GetGroup());
                count++;
                createLinked = false;
            }
            // With no parent node, the element hangs from the scene root.
            if (sourceNode == null)
            {
                sourceNode = scene.GetRoot();
            }

            DalnoRo.Framework.Gallelia.C3DSceneNode node = sourceNode;
            // When the source node already carries an element or instance key, that node is reused
            // for this element and the node-creation block below is skipped.
            if (!PackedKeyIndex.GetInstance().IsElementOrInstanceKey(sourceNode.GetObjectGUID()))
            {
                node = scene.CreateChildNode(sourceNode);
                node.MarkAsSelected(true);
                node.SetName(this.GetName());
                node.SetCollapseKey(sourceNode.GetCollapseKeyName(), sourceNode.GetCollapseKeyGuid());
                count++;
                // The node and its base object count as two.
                DalnoRo.Framework.Gallelia.C3DBaseObject baseObject = this.CreateBaseObject(node);
                count++;
                // The third argument flags whether this element's own GUID is an element or
                // instance key.
                node.SetObjectGUID(sourceNode.GetObjectGUID(), this.GUID, PackedKeyIndex.GetInstance().IsElementOrInstanceKey(this.GUID));
                if (this.GetJsonData() != string.Empty)
                {
                    node.SetJsonData(this.GetJsonData());
                }
                if (this.GetParameters() != null)
                {
                    node.SetParametersInfos(this.GetParameters());
                }
                if (!string.IsNullOrEmpty(this.GetSubstitutionKey()))
                {
                    node.SetSubstitutionKey(this.GetSubstitutionKey());
                }
                // Same low-32-bit truncation as for the flags: a custom value of 0x1_0000_0005 is
                // stored as 5.
                baseObject.SetIntCustomData(FactoryContext.CustomDataKey, (int)(this.GetCustomValue() & 4294967295L));
                // Only element keys are registered in NodesByElement, keyed by this element.
                if (PackedKeyIndex.GetInstance().IsElementKey(this.GUID))
                {
                    context.GetImporter().NodesByElement.Add(this, node);
                }
            }

            // A leaf with no entries carries its own local transform. Otherwise the node stays at
            // identity, and the entry nodes below it take the full world transform instead.
            if (this.GetChildren().Count == 0 && this.GetEntries().Count == 0)
            {
                node.SetNodeLocalTM(0, this.GetLocalTransform());
            }
            else
            {
                node.SetNodeLocalTM(0, DalnoRo.Framework.MathLib.Matrix.Identity);
            }

            // Each entry gets its own child node, placed at this element's world transform and
            // counted once.
            foreach (SceneEntry entry in this.GetEntries())
            {
                DalnoRo.Framework.Gallelia.C3DSceneNode entryNode = scene.CreateChildNode(node);
                count++;
                entryNode.MarkAsSelected(true);
                entryNode.SetNodeLocalTM(0, this.GetWorldTransform());
                entryNode.SetCollapseKey(node.GetCollapseKeyName(), node.GetCollapseKeyGuid());
                DalnoRo.Framework.Gallelia.C3DGeomObject geometry = entry.GetGeomObject();
                // Geometry that another element already built for this entry is instanced rather
                // than rebuilt.
                if (geometry != null)
                {
                    DalnoRo.Framework.Gallelia.C3DGeomObject instance = scene.CreateObjectInstance(geometry, entryNode);
                    // The instance GUID packs the node's object GUID, the entry GUID and the
                    // entry's current index. Bumping the index afterwards gives the next instance
                    // of the same entry a different GUID.
                    long instanceGuid = PackedKeyIndex.GetInstance().PackWithFlags(PackedKeyIndex.EntityKind.Instance, node.GetObjectGUID(), entry.GUID, entry.GetIndex());
                    entry.SetIndex(entry.GetIndex() + 1);
                    // Named as the label, an underscore, and the low 16 bits of the instance GUID.
                    entryNode.SetName(string.Concat(entry.GetLabel(), "_", instanceGuid & 65535L));
                    entryNode.SetObjectGUID(node.GetObjectGUID(), instanceGuid, false);
                    entryNode.SetInstanceGUID(entry.GUID);
                    ((DalnoRo.Framework.Gallelia.C3DBaseObject)instance).SetIntCustomData(FactoryContext.CustomDataKey, (int)(this.GetCustomValue() & 4294967295L));
                }
                else
                {
                    // On first use the geometry is built into a new object. On success the object
                    // and node are cached on the entry and the index is set to 1, so later
                    // instances start numbering from 1. On failure nothing is cached, and the next
                    // element that uses the entry tries to build again.
                    geometry = entryNode.Create3DGeomObject();
                    if (entry.BuildGeometry(context, scene, geometry))
                    {
                        entry.SetGeomObject(geometry);
                        entry.SetSceneNode(entryNode);
                        entry.SetIndex(1);
                    }
                    // The low 16 bits of the entry GUID give the suffix; for example, GUID 0x12345
                    // (74565) gives label_9029.
                    entryNode.SetName(string.Concat(entry.GetLabel(), "_", entry.GUID & 65535L));
                    entryNode.SetObjectGUID(node.GetObjectGUID(), entry.GUID, false);
                    ((DalnoRo.Framework.Gallelia.C3DBaseObject)geometry).SetIntCustomData(FactoryContext.CustomDataKey, (int)(this.GetCustomValue() & 4294967295L));
                    entryNode.SetInstanceGUID(entry.GUID);
                }
                // Repeated for each entry and written to the element's node, so it also applies
                // when that node was reused from the source node.
                if (this.GetJsonData() != string.Empty)
                {
                    node.SetJsonData(this.GetJsonData());
                }
                if (this.GetParameters() != null)
                {
                    node.SetParametersInfos(this.GetParameters());
                }
                if (!string.IsNullOrEmpty(this.GetSubstitutionKey()))
                {
                    node.SetSubstitutionKey(this.GetSubstitutionKey());
                }
            }

            // Empty children are collected and removed after the loop, because removing from a
            // List inside foreach throws InvalidOperationException.
            List<SceneElement> emptyChildren = new List<SceneElement>();
            emptyChildren.Capacity = this.GetChildren().Count;
            foreach (SceneElement child in this.GetChildren())
            {
                // Children hang from this element's node and receive createLinked as already
                // cleared above when a sync happened.
                int childCount = child.BuildNodes(context, scene, node, createLinked);
                if (childCount != 0)
                {
                    count += childCount;
                }
                else
                {
                    emptyChildren.Add(child);
                }
            }
            foreach (SceneElement child in emptyChildren)
            {
                this.GetChildren().Remove(child);
            }
            return count;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool IsFullyResolved()
        {
            // Any entry here or anywhere below makes the subtree unresolved; a null entries list
            // counts as having none.
            if (this.GetEntries() != null && this.GetEntries().Count > 0)
            {
                return false;
            }
            // Checks the children depth first and stops at the first unresolved one, so a leaf
            // with no entries is resolved.
            foreach (SceneElement child in this.GetChildren())
            {
                if (!child.IsFullyResolved())
                {
                    return false;
                }
            }
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void Detach()
        {
            // Only subtrees without entries are dismantled: the children and entries are cleared,
            // and this element is removed from its parent's child list.
            if (this.IsFullyResolved())
            {
                this.GetChildren().Clear();
                this.GetEntries().Clear();
                if (this.parent != null)
                {
                    this.parent.GetChildren().Remove(this);
                }
            }
        }
    }
}
