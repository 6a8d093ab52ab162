// Scene graph of Gallelia: nodes, objects, materials, instances and the collapse operations.
#include "gallelia.h"
#include <algorithm>
#include <cmath>
#include <set>

namespace gallelia {

C3DGeomObject* C3DSceneNode::GetGeomObject(int index) const
{
    for (C3DBaseObject* object : objects)
        if (object->kind == C3DBaseObject::GEOMETRY && index-- == 0)
            return static_cast<C3DGeomObject*>(object);
    return nullptr;
}

void C3DSceneNode::RemoveGeomObjects()
{
    objects.erase(std::remove_if(objects.begin(), objects.end(),
        [](C3DBaseObject* object) { return object->kind == C3DBaseObject::GEOMETRY; }), objects.end());
}

static void Detach(C3DSceneNode* node)
{
    std::vector<C3DSceneNode*>& siblings = node->parent->children;
    siblings.erase(std::find(siblings.begin(), siblings.end(), node));
    node->parent = nullptr;
}

static void Attach(C3DSceneNode* node, C3DSceneNode* parent)
{
    node->parent = parent;
    parent->children.push_back(node);
}

C3DScene::C3DScene()
{
    nodes.emplace_back(new C3DSceneNode());
    root = nodes.back().get();
    root->scene = this;
}

C3DSceneNode* C3DScene::CreateChildNode(C3DSceneNode* parent)
{
    nodes.emplace_back(new C3DSceneNode());
    C3DSceneNode* node = nodes.back().get();
    node->scene = this;
    Attach(node, parent ? parent : root);
    return node;
}

C3DMaterial* C3DScene::CreateMaterial()
{
    materials.emplace_back(new C3DMaterial());
    materials.back()->id = (int)materials.size();
    return materials.back().get();
}

const C3DMaterial* C3DScene::FindMaterial(int id) const
{
    return id > 0 && id <= (int)materials.size() ? materials[id - 1].get() : nullptr;
}

// The node's geometry is replaced by an object sharing the geometry of the given one.
C3DGeomObject* C3DScene::CreateObjectInstance(C3DGeomObject* object, C3DSceneNode* node)
{
    node->RemoveGeomObjects();
    C3DGeomObject* instance = AddObject(node, new C3DGeomObject());
    instance->mesh = object->mesh;
    return instance;
}

static void CollectMeshes(C3DSceneNode* node, std::set<CMesh*>& meshes)
{
    for (C3DBaseObject* object : node->objects)
        if (object->kind == C3DBaseObject::GEOMETRY)
            meshes.insert(static_cast<C3DGeomObject*>(object)->mesh.get());
    for (C3DSceneNode* child : node->children)
        CollectMeshes(child, meshes);
}

// Welds coincident points and cleans every mesh; returns the number of points removed.
int C3DScene::DoOptimisation()
{
    std::set<CMesh*> meshes;
    CollectMeshes(root, meshes);
    int removed = 0;
    for (CMesh* mesh : meshes)
    {
        size_t before = mesh->points.points.size();
        mesh->Weld(1e-6f);
        mesh->Clean();
        removed += (int)(before - mesh->points.points.size());
    }
    return removed;
}

static bool SameMatrix(const Mat4& a, const Mat4& b)
{
    for (int i = 0; i < 16; i++)
        if (std::fabs(a.m[i] - b.m[i]) > 1e-5f)
            return false;
    return true;
}

// When all children of the node have the same local transform, it moves to the node.
bool C3DScene::ShiftLocalTMToParent(C3DSceneNode* node)
{
    if (node->children.empty())
        return false;
    Mat4 shared = node->children[0]->tm;
    for (C3DSceneNode* child : node->children)
        if (!SameMatrix(child->tm, shared))
            return false;
    node->tm = node->tm * shared;
    for (C3DSceneNode* child : node->children)
        child->tm = Mat4::Identity();
    return true;
}

// Merges into one mesh the geometry of the node and of its visible descendants with the node's collapse key,
// transformed into the node's frame (and into its parent's frame, the node's transform baked in, unless
// keepLocalTM). Descendants of another key or hidden keep their subtree, moved under the node.
// Returns the node, or null when it holds no geometry.
C3DSceneNode* C3DScene::CollapseNode(C3DSceneNode* node, bool keepLocalTM, uint32_t key)
{
    std::vector<std::pair<C3DGeomObject*, Mat4>> parts;
    for (C3DBaseObject* object : node->objects)
        if (object->kind == C3DBaseObject::GEOMETRY)
            parts.push_back({ static_cast<C3DGeomObject*>(object), Mat4::Identity() });
    size_t ownParts = parts.size();
    std::vector<std::pair<C3DSceneNode*, Mat4>> stack;
    for (C3DSceneNode* child : std::vector<C3DSceneNode*>(node->children))
        stack.push_back({ child, Mat4::Identity() });
    while (!stack.empty())
    {
        C3DSceneNode* current = stack.back().first;
        Mat4 above = stack.back().second;
        stack.pop_back();
        if (current->hidden || current->collapseGuid != node->collapseGuid)
        {
            if (current->parent != node)
            {
                Detach(current);
                current->tm = above * current->tm;
                Attach(current, node);
            }
            continue;
        }
        Mat4 transform = above * current->tm;
        for (C3DBaseObject* object : current->objects)
            if (object->kind == C3DBaseObject::GEOMETRY)
                parts.push_back({ static_cast<C3DGeomObject*>(object), transform });
        for (C3DSceneNode* child : std::vector<C3DSceneNode*>(current->children))
            stack.push_back({ child, transform });
        if (current->parent == node)
            Detach(current);
    }
    if (parts.empty())
        return nullptr;
    if (parts.size() == 1 && ownParts == 1 && keepLocalTM)
        return node;
    C3DGeomObject* merged = new C3DGeomObject();
    for (auto& part : parts)
    {
        merged->mesh->Append(*part.first->mesh, keepLocalTM ? part.second : node->tm * part.second, -1);
        auto found = part.first->customData.find(key);
        if (found != part.first->customData.end() && !merged->customData.count(key))
            merged->customData[key] = found->second;
    }
    merged->mesh->Clean();
    if (!keepLocalTM)
        node->tm = Mat4::Identity();
    node->RemoveGeomObjects();
    AddObject(node, merged);
    return node;
}

// Visible geometry nodes in world space, with the node's transform.
static void CollectVisible(C3DSceneNode* node, const Mat4& above, std::vector<std::pair<C3DSceneNode*, Mat4>>& out)
{
    if (node->hidden)
        return;
    Mat4 world = above * node->tm;
    if (node->GetGeomObject(0))
        out.push_back({ node, world });
    for (C3DSceneNode* child : node->children)
        CollectVisible(child, world, out);
}

// Nodes left with no content (no children, no objects but groups) are taken out of the tree.
void C3DScene::Prune(C3DSceneNode* node)
{
    for (C3DSceneNode* child : std::vector<C3DSceneNode*>(node->children))
        Prune(child);
    bool content = !node->children.empty() || node->hidden || node == root;
    for (C3DBaseObject* object : node->objects)
        content |= object->kind != C3DBaseObject::GROUP;
    if (!content)
        Detach(node);
}

// One node under the root per material, holding all visible geometry of that material in world space.
void C3DScene::CollapseByMaterial()
{
    std::vector<std::pair<C3DSceneNode*, Mat4>> visible;
    CollectVisible(root, Mat4::Identity(), visible);
    std::map<int, C3DGeomObject*> byMaterial;
    for (auto& entry : visible)
    {
        for (int i = 0; C3DGeomObject* object = entry.first->GetGeomObject(i); i++)
        {
            std::set<int> used;
            for (const Face& face : object->mesh->faces.faces)
                used.insert(face.material);
            for (int material : used)
            {
                C3DGeomObject*& merged = byMaterial[material];
                if (!merged)
                    merged = new C3DGeomObject();
                merged->mesh->Append(*object->mesh, entry.second, material);
            }
        }
        entry.first->RemoveGeomObjects();
    }
    Prune(root);
    for (auto& entry : byMaterial)
    {
        C3DSceneNode* node = CreateChildNode(root);
        const C3DMaterial* material = FindMaterial(entry.first);
        node->name = material && !material->name.empty() ? material->name : "Material_" + std::to_string(entry.first);
        entry.second->mesh->Clean();
        AddObject(node, entry.second);
    }
}

// Whether the node's collapse key (its low 32 bits) or the custom data under key of one of its objects is id.
static bool HasFilterId(const C3DSceneNode* node, uint32_t key, int id)
{
    bool found = (int)(node->collapseGuid & 0xFFFFFFFF) == id;
    for (C3DBaseObject* object : node->objects)
        found |= object->customData.count(key) && object->customData.at(key) == id;
    return found;
}

// One node under the root per filter id, holding the visible geometry of the nodes with that id (HasFilterId),
// in world space; the merged object gets the id as custom data under key.
void C3DScene::CollapseByFilter(uint32_t key, const int* ids, const char* const* names, int count)
{
    std::vector<std::pair<C3DSceneNode*, Mat4>> visible;
    CollectVisible(root, Mat4::Identity(), visible);
    std::vector<C3DGeomObject*> merged(count, nullptr);
    for (auto& entry : visible)
        for (int filter = 0; filter < count; filter++)
            if (HasFilterId(entry.first, key, ids[filter]))
            {
                if (!merged[filter])
                    merged[filter] = new C3DGeomObject();
                for (int i = 0; C3DGeomObject* object = entry.first->GetGeomObject(i); i++)
                    merged[filter]->mesh->Append(*object->mesh, entry.second, -1);
                entry.first->RemoveGeomObjects();
                break;
            }
    Prune(root);
    for (int filter = 0; filter < count; filter++)
        if (merged[filter])
        {
            C3DSceneNode* node = CreateChildNode(root);
            node->name = names && names[filter] ? names[filter] : std::to_string(ids[filter]);
            merged[filter]->mesh->Clean();
            merged[filter]->customData[key] = ids[filter];
            AddObject(node, merged[filter]);
        }
}

}
