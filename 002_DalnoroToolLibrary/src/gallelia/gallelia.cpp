// C entry points of libgallelia.so, called by the managed wrappers (DalnoroToolLibrary/Gallelia/NativeMethods.cs).
#include "gallelia.h"
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <set>

using namespace gallelia;

static std::set<C3DScene*> liveScenes;

static std::string Text(const char* text)
{
    return text ? text : "";
}

static CMesh& MeshOf(C3DGeomObject* object)
{
    return *object->mesh;
}

// Face `face` of the list gets `size` point indices (the list grows to hold it).
static void SetFace(C3DFaceList* list, int face, int size, const int* indices, int material)
{
    if (face < 0)
        return;
    if (face >= (int)list->faces.size())
        list->faces.resize(face + 1);
    list->faces[face].index.assign(indices, indices + size);
    list->faces[face].material = material;
}

static void SetPoint(C3DPointList* list, int index, float x, float y, float z)
{
    if (index < 0)
        return;
    if (index >= (int)list->points.size())
        list->points.resize(index + 1, Vec3 { 0, 0, 0 });
    list->points[index] = { x, y, z };
}

extern "C" {

// library
int Library_Initialize() { return 7400; }
void Library_Shutdown()
{
    for (C3DScene* scene : liveScenes)
        delete scene;
    liveScenes.clear();
}

// objects
void C3DBaseObject_SetIntCustomData(C3DBaseObject* object, uint32_t key, int value) { object->customData[key] = value; }
C3DFaceList* C3DGeomObject_GetFaceList(C3DGeomObject* object) { return &MeshOf(object).faces; }
C3DPointList* C3DGeomObject_GetPointList(C3DGeomObject* object) { return &MeshOf(object).points; }
CPointNormalChannel* C3DGeomObject_GetPointNormalChannel(C3DGeomObject* object)
{
    for (auto& channel : MeshOf(object).channels.channels)
        if (channel->type == CHANNEL3D_POINT_NORMALS)
            return static_cast<CPointNormalChannel*>(channel.get());
    return nullptr;
}
CDependentChannels* C3DGeomObject_GetChannels(C3DGeomObject* object) { return &MeshOf(object).channels; }
int C3DGeomObject_GetGlobalUVWChannel(C3DGeomObject* object) { return MeshOf(object).globalUVW; }
int C3DGeomObject_GlobalizeChannels(C3DGeomObject* object, C3DScene*, bool removeOthers) { return MeshOf(object).Globalize(removeOthers); }
bool C3DGeomObject_UnifyNormals(C3DGeomObject* object) { return MeshOf(object).UnifyNormals(); }
bool C3DGeomObject_FlipNormals(C3DGeomObject* object, int, bool) { return MeshOf(object).FlipNormals(); }
bool C3DGeomObject_Triangulate(C3DGeomObject* object, int, int, bool) { return MeshOf(object).Triangulate(); }
int C3DGeomObject_Weld3DPoints(C3DGeomObject* object, float distance, int, int, int) { return MeshOf(object).Weld(distance); }
bool C3DGeomObject_Clean(C3DGeomObject* object) { return MeshOf(object).Clean(); }
CChannel* CChannel_Create(_Channel3DType type, uint32_t id) { return CreateChannel(type, id); }
// The object takes the channel; its faces are made as many as the object's faces.
void C3DGeomObject_AddChannel(C3DGeomObject* object, CChannel* channel)
{
    channel->faces.faces.resize(MeshOf(object).faces.faces.size());
    MeshOf(object).channels.channels.emplace_back(channel);
}

// channels
CUVWPointList* CUVWChannel_GetUVWPointList(CUVWChannel* channel) { return &channel->points; }
CUVWFaceList* CUVWChannel_GetUVWFaceList(CUVWChannel* channel) { return &channel->faces; }
C3DVectorList* CSpecNormalChannel_GetNormalVectorList(CSpecNormalChannel* channel) { return &channel->points; }
CNormalFaceList* CSpecNormalChannel_GetNormalFaceList(CSpecNormalChannel* channel) { return &channel->faces; }
C3DVectorList* CPointNormalChannel_GetNormalVectorList(CPointNormalChannel* channel) { return &channel->points; }
CNormalFaceList* CPointNormalChannel_GetNormalFaceList(CPointNormalChannel* channel) { return &channel->faces; }
void* CChannel_CastToVoid(void* channel) { return dynamic_cast<void*>(static_cast<CChannel*>(channel)); }
void CChannel_Destruct(void* channel) { static_cast<CChannel*>(channel)->~CChannel(); }
void OperatorDelete(void* memory) { ::operator delete(memory); }

// lists
void C3DPointList_SetSize(C3DPointList* list, int size) { list->points.resize(size, Vec3 { 0, 0, 0 }); }
void C3DPointList_SetElementAt(C3DPointList* list, int index, float x, float y, float z) { SetPoint(list, index, x, y, z); }
void C3DFaceList_SetSize(C3DFaceList* list, int count, int polySize) { list->faces.assign(count, Face { std::vector<int>(polySize, 0) }); }
void C3DFaceList_SetPolySize(C3DFaceList* list, int face, int size, const int* indices, int material) { SetFace(list, face, size, indices, material); }
void CUVWPointList_SetSize(CUVWPointList* list, int size) { list->points.resize(size, Vec3 { 0, 0, 0 }); }
void CUVWPointList_SetElementAt(CUVWPointList* list, int index, float u, float v, float w) { SetPoint(list, index, u, v, w); }
void CUVWFaceList_SetSize(CUVWFaceList* list, int count, int polySize) { list->faces.assign(count, Face { std::vector<int>(polySize, 0) }); }
void CUVWFaceList_SetPolySize(CUVWFaceList* list, int face, int size, const int* indices) { SetFace(list, face, size, indices, 0); }

// scene
C3DScene* C3DScene_Create()
{
    C3DScene* scene = new C3DScene();
    liveScenes.insert(scene);
    return scene;
}
void C3DScene_Delete(C3DScene* scene)
{
    if (liveScenes.erase(scene))
        delete scene;
}
C3DSceneNode* C3DScene_GetRoot(C3DScene* scene) { return scene->root; }
C3DSceneNode* C3DScene_CreateChildNode(C3DScene* scene, C3DSceneNode* parent) { return scene->CreateChildNode(parent); }
C3DGeomObject* C3DScene_CreateObjectInstance(C3DScene* scene, C3DGeomObject* object, C3DSceneNode* node) { return scene->CreateObjectInstance(object, node); }
C3DMaterial* C3DScene_CreateMaterial(C3DScene* scene) { return scene->CreateMaterial(); }
void C3DScene_SetScaleFactor(C3DScene* scene, float scale) { scene->scale = scale; }
int C3DScene_DoOptimisation(C3DScene* scene) { return scene->DoOptimisation(); }
void C3DScene_CollapseSceneByFilter(C3DScene* scene, uint32_t key, const int* ids, const char* const* names, int count) { scene->CollapseByFilter(key, ids, names, count); }
void C3DScene_CollapseByMaterial(C3DScene* scene) { scene->CollapseByMaterial(); }
C3DSceneNode* C3DScene_CollapseNode(C3DScene* scene, C3DSceneNode* node, bool keepLocalTM, uint32_t key) { return scene->CollapseNode(node, keepLocalTM, key); }
bool C3DScene_ShiftLocalTMToParent(C3DScene* scene, C3DSceneNode* node) { return scene->ShiftLocalTMToParent(node); }
void C3DScene_ShowHiddenNodes(C3DScene* scene, bool show) { scene->showHidden = show; }

// The scene as FBX 7.4 ASCII text in a malloc'ed, zero-ended buffer (free it with FreeFbxText); relative texture paths
// are taken from the folder of scenePath (may be null). The file save and the synch both use it.
char* C3DScene_WriteFbx(C3DScene* scene, const char* scenePath, bool embedTextures, int* length)
{
    std::string path = Text(scenePath);
    size_t slash = path.find_last_of('/');
    std::string text = WriteFbx(*scene, embedTextures, slash == std::string::npos ? std::string() : path.substr(0, slash));
    char* buffer = static_cast<char*>(std::malloc(text.size() + 1));
    std::memcpy(buffer, text.c_str(), text.size() + 1);
    if (length)
        *length = (int)text.size();
    return buffer;
}
void FreeFbxText(char* text) { std::free(text); }

// Saves the scene at path: 1 when written, -1 when the file cannot be written.
int C3DScene_SaveFbx(C3DScene* scene, const char* path, bool embedTextures)
{
    int length = 0;
    char* text = C3DScene_WriteFbx(scene, path, embedTextures, &length);
    FILE* file = std::fopen(Text(path).c_str(), "wb");
    int result = file && std::fwrite(text, 1, length, file) == (size_t)length ? 1 : -1;
    if (file && std::fclose(file) != 0)
        result = -1;
    FreeFbxText(text);
    return result;
}

// nodes
C3DGeomObject* C3DSceneNode_Create3DGeomObject(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DGeomObject()); }
C3DGroup* C3DSceneNode_Create3DGroupObject(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DGroup()); }
C3DDummy* C3DSceneNode_Create3DDummyObject(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DDummy()); }
C3DLight* C3DSceneNode_Create3DLightObject(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DLight()); }
C3DCamera* C3DSceneNode_Create3DCameraObject(C3DSceneNode* node, bool active) { return node->scene->AddObject(node, new C3DCamera(active)); }
C3DGeomObject* C3DSceneNode_Create3DCubeObject(C3DSceneNode* node, double x, double y, double z)
{
    C3DGeomObject* object = node->scene->AddObject(node, new C3DGeomObject());
    object->mesh->SetBox((float)x, (float)y, (float)z);
    return object;
}
void C3DSceneNode_MarkAsHidden(C3DSceneNode* node, bool hidden) { node->hidden = hidden; }
void C3DSceneNode_MarkAsSelected(C3DSceneNode* node, bool selected) { node->selected = selected; }
void C3DSceneNode_SetName(C3DSceneNode* node, const char* name) { node->name = Text(name); }
void C3DSceneNode_SetCollapseKey(C3DSceneNode* node, const char* name, int64_t guid)
{
    node->collapseName = Text(name);
    node->collapseGuid = guid;
}
const char* C3DSceneNode_GetCollapseKeyName(C3DSceneNode* node) { return node->collapseName.c_str(); }
int64_t C3DSceneNode_GetCollapseKeyGuid(C3DSceneNode* node) { return node->collapseGuid; }
int64_t C3DSceneNode_GetObjectGUID(C3DSceneNode* node) { return node->guid; }
void C3DSceneNode_SetObjectGUID(C3DSceneNode* node, int64_t parentGuid, int64_t guid, bool known)
{
    node->parentGuid = parentGuid;
    node->guid = guid;
    node->known = known;
}
void C3DSceneNode_SetInstanceGUID(C3DSceneNode* node, int64_t guid) { node->instanceGuid = guid; }
void C3DSceneNode_SetJsonData(C3DSceneNode* node, const char* json) { node->json = Text(json); }
// Parameter i is keys[i] with the next valueCounts[i] strings of values.
void C3DSceneNode_SetParametersInfos(C3DSceneNode* node, const char* const* keys, const int* valueCounts, int count, const char* const* values)
{
    node->parameters.clear();
    for (int i = 0, next = 0; i < count; i++)
    {
        std::vector<std::string> list;
        for (int k = 0; k < valueCounts[i]; k++)
            list.push_back(Text(values[next++]));
        node->parameters.push_back({ Text(keys[i]), list });
    }
}
void C3DSceneNode_SetSubstitutionKey(C3DSceneNode* node, const char* key) { node->substitutionKey = Text(key); }
void C3DSceneNode_SetNodeLocalTM(C3DSceneNode* node, int, const float* matrix) { std::memcpy(node->tm.m, matrix, sizeof(node->tm.m)); }
C3DGeomObject* C3DSceneNode_GetGeomObject(C3DSceneNode* node, int index) { return node->GetGeomObject(index); }

// materials
void C3DMaterial_SetName(C3DMaterial* material, const char* name) { material->name = Text(name); }
void C3DMaterial_SetDiffuseColor(C3DMaterial* material, uint32_t, float red, float green, float blue)
{
    material->diffuse[0] = red;
    material->diffuse[1] = green;
    material->diffuse[2] = blue;
}
void C3DMaterial_SetTransparencyFactor(C3DMaterial* material, uint32_t, float factor) { material->transparency = factor; }
void C3DMaterial_SetObjectGUID(C3DMaterial* material, int64_t guid) { material->guid = guid; }
void C3DMaterial_SetJsonData(C3DMaterial* material, const char* json) { material->json = Text(json); }
void C3DMaterial_SetSubstitutionKey(C3DMaterial* material, const char* key) { material->substitutionKey = Text(key); }
void C3DMaterial_SetDiffuseMaps(C3DMaterial* material, const char* path, int) { material->diffuseMap = Text(path); }
int C3DMaterial_GetMaterialID(C3DMaterial* material) { return material->id; }

}
