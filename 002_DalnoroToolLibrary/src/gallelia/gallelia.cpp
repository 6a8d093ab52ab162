// C entry points of libgallelia.so, called by the managed wrappers (DalnoroToolLibrary/Gallelia/Module1.cs).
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

// Face p_face of the list gets p_size point indices (the list grows to hold it).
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
int gaa() { return 7400; }
void gab()
{
    for (C3DScene* scene : liveScenes)
        delete scene;
    liveScenes.clear();
}

// objects
void gta(C3DBaseObject* object, uint32_t key, int value) { object->customData[key] = value; }
C3DFaceList* gib(C3DGeomObject* object) { return &MeshOf(object).faces; }
C3DPointList* gic(C3DGeomObject* object) { return &MeshOf(object).points; }
CPointNormalChannel* glx(C3DGeomObject* object)
{
    for (auto& channel : MeshOf(object).channels.channels)
        if (channel->type == CHANNEL3D_POINT_NORMALS)
            return static_cast<CPointNormalChannel*>(channel.get());
    return nullptr;
}
CDependentChannels* glw(C3DGeomObject* object) { return &MeshOf(object).channels; }
int glz(C3DGeomObject* object) { return MeshOf(object).globalUVW; }
int gma(C3DGeomObject* object, C3DScene*, bool removeOthers) { return MeshOf(object).Globalize(removeOthers); }
bool gmb(C3DGeomObject* object) { return MeshOf(object).UnifyNormals(); }
bool gmc(C3DGeomObject* object, int, bool) { return MeshOf(object).FlipNormals(); }
bool gmd(C3DGeomObject* object, int, int, bool) { return MeshOf(object).Triangulate(); }
int gid(C3DGeomObject* object, float distance, int, int, int) { return MeshOf(object).Weld(distance); }
bool gte(C3DGeomObject* object) { return MeshOf(object).Clean(); }
CChannel* glv(_Channel3DType type, uint32_t id) { return CreateChannel(type, id); }
// The object takes the channel; its faces are made as many as the object's faces.
void gly(C3DGeomObject* object, CChannel* channel)
{
    channel->faces.faces.resize(MeshOf(object).faces.faces.size());
    MeshOf(object).channels.channels.emplace_back(channel);
}

// channels
CUVWPointList* gqm(CUVWChannel* channel) { return &channel->points; }
CUVWFaceList* gql(CUVWChannel* channel) { return &channel->faces; }
C3DVectorList* gqk(CSpecNormalChannel* channel) { return &channel->points; }
CNormalFaceList* gqj(CSpecNormalChannel* channel) { return &channel->faces; }
C3DVectorList* gpz(CPointNormalChannel* channel) { return &channel->points; }
CNormalFaceList* gqa(CPointNormalChannel* channel) { return &channel->faces; }
void* gpf(void* channel) { return dynamic_cast<void*>(static_cast<CChannel*>(channel)); }
void gpg(void* channel) { static_cast<CChannel*>(channel)->~CChannel(); }
void gdu(void* memory) { ::operator delete(memory); }

// lists
void gpa(C3DPointList* list, int size) { list->points.resize(size, Vec3 { 0, 0, 0 }); }
void gpb(C3DPointList* list, int index, float x, float y, float z) { SetPoint(list, index, x, y, z); }
void gfa(C3DFaceList* list, int count, int polySize) { list->faces.assign(count, Face { std::vector<int>(polySize, 0) }); }
void gfb(C3DFaceList* list, int face, int size, const int* indices, int material) { SetFace(list, face, size, indices, material); }
void gua(CUVWPointList* list, int size) { list->points.resize(size, Vec3 { 0, 0, 0 }); }
void gub(CUVWPointList* list, int index, float u, float v, float w) { SetPoint(list, index, u, v, w); }
void guc(CUVWFaceList* list, int count, int polySize) { list->faces.assign(count, Face { std::vector<int>(polySize, 0) }); }
void gud(CUVWFaceList* list, int face, int size, const int* indices) { SetFace(list, face, size, indices, 0); }

// scene
C3DScene* gsa()
{
    C3DScene* scene = new C3DScene();
    liveScenes.insert(scene);
    return scene;
}
void gsb(C3DScene* scene)
{
    if (liveScenes.erase(scene))
        delete scene;
}
C3DSceneNode* gsc(C3DScene* scene) { return scene->root; }
C3DSceneNode* gse(C3DScene* scene, C3DSceneNode* parent) { return scene->CreateChildNode(parent); }
C3DGeomObject* gsf(C3DScene* scene, C3DGeomObject* object, C3DSceneNode* node) { return scene->CreateObjectInstance(object, node); }
C3DMaterial* gsg(C3DScene* scene) { return scene->CreateMaterial(); }
void gsh(C3DScene* scene, float scale) { scene->scale = scale; }
int gsi(C3DScene* scene) { return scene->DoOptimisation(); }
void gsj(C3DScene* scene, uint32_t key, const int* ids, const char* const* names, int count) { scene->CollapseByFilter(key, ids, names, count); }
void gsk(C3DScene* scene) { scene->CollapseByMaterial(); }
C3DSceneNode* gsl(C3DScene* scene, C3DSceneNode* node, bool keepLocalTM, uint32_t key) { return scene->CollapseNode(node, keepLocalTM, key); }
bool gsm(C3DScene* scene, C3DSceneNode* node) { return scene->ShiftLocalTMToParent(node); }
void gsn(C3DScene* scene, bool show) { scene->showHidden = show; }

// The scene as FBX 7.4 ASCII text in a malloc'ed, zero-ended buffer (free it with gsq); relative texture paths
// are taken from the folder of p_scenePath (may be null). The file save and the synch both use it.
char* gsp(C3DScene* scene, const char* scenePath, bool embedTextures, int* length)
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
void gsq(char* text) { std::free(text); }

// Saves the scene at p_path: 1 when written, -1 when the file cannot be written.
int gso(C3DScene* scene, const char* path, bool embedTextures)
{
    int length = 0;
    char* text = gsp(scene, path, embedTextures, &length);
    FILE* file = std::fopen(Text(path).c_str(), "wb");
    int result = file && std::fwrite(text, 1, length, file) == (size_t)length ? 1 : -1;
    if (file && std::fclose(file) != 0)
        result = -1;
    gsq(text);
    return result;
}

// nodes
C3DGeomObject* gna(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DGeomObject()); }
C3DGroup* gnb(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DGroup()); }
C3DDummy* gnc(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DDummy()); }
C3DLight* gnu(C3DSceneNode* node) { return node->scene->AddObject(node, new C3DLight()); }
C3DCamera* gnd(C3DSceneNode* node, bool active) { return node->scene->AddObject(node, new C3DCamera(active)); }
C3DGeomObject* gne(C3DSceneNode* node, double x, double y, double z)
{
    C3DGeomObject* object = node->scene->AddObject(node, new C3DGeomObject());
    object->mesh->SetBox((float)x, (float)y, (float)z);
    return object;
}
void gnf(C3DSceneNode* node, bool hidden) { node->hidden = hidden; }
void gng(C3DSceneNode* node, bool selected) { node->selected = selected; }
void gnh(C3DSceneNode* node, const char* name) { node->name = Text(name); }
void gni(C3DSceneNode* node, const char* name, int64_t guid)
{
    node->collapseName = Text(name);
    node->collapseGuid = guid;
}
const char* gnj(C3DSceneNode* node) { return node->collapseName.c_str(); }
int64_t gnk(C3DSceneNode* node) { return node->collapseGuid; }
int64_t gnl(C3DSceneNode* node) { return node->guid; }
void gnm(C3DSceneNode* node, int64_t parentGuid, int64_t guid, bool known)
{
    node->parentGuid = parentGuid;
    node->guid = guid;
    node->known = known;
}
void gnn(C3DSceneNode* node, int64_t guid) { node->instanceGuid = guid; }
void gno(C3DSceneNode* node, const char* json) { node->json = Text(json); }
// Parameter i is p_keys[i] with the next p_valueCounts[i] strings of p_values.
void gnp(C3DSceneNode* node, const char* const* keys, const int* valueCounts, int count, const char* const* values)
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
void gnr(C3DSceneNode* node, const char* key) { node->substitutionKey = Text(key); }
void gns(C3DSceneNode* node, int, const float* matrix) { std::memcpy(node->tm.m, matrix, sizeof(node->tm.m)); }
C3DGeomObject* gnt(C3DSceneNode* node, int index) { return node->GetGeomObject(index); }

// materials
void gxa(C3DMaterial* material, const char* name) { material->name = Text(name); }
void gxb(C3DMaterial* material, uint32_t, float red, float green, float blue)
{
    material->diffuse[0] = red;
    material->diffuse[1] = green;
    material->diffuse[2] = blue;
}
void gxc(C3DMaterial* material, uint32_t, float factor) { material->transparency = factor; }
void gxd(C3DMaterial* material, int64_t guid) { material->guid = guid; }
void gxe(C3DMaterial* material, const char* json) { material->json = Text(json); }
void gxf(C3DMaterial* material, const char* key) { material->substitutionKey = Text(key); }
void gxg(C3DMaterial* material, const char* path, int) { material->diffuseMap = Text(path); }
int gxh(C3DMaterial* material) { return material->id; }

}
