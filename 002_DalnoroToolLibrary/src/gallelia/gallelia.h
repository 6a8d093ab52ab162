// Gallelia scene library, native part: scene graph, geometry with channels, FBX 7.4 ASCII writer.
// The managed wrappers (DalnoRo.Framework.Gallelia) reach it through the C entry points in gallelia.cpp.
#pragma once
#include <cstdint>
#include <map>
#include <memory>
#include <string>
#include <vector>

namespace gallelia {

struct Vec3 { float x, y, z; };
struct Face { std::vector<int> index; int material = 0; };
struct Mat4 { float m[16]; static Mat4 Identity(); };   // row-major, points are column vectors (p' = M p)
Mat4 operator*(const Mat4& a, const Mat4& b);
Vec3 TransformPoint(const Mat4& m, const Vec3& p);
Vec3 TransformVector(const Mat4& m, const Vec3& v);

class C3DPointList { public: std::vector<Vec3> points; };
class C3DFaceList { public: std::vector<Face> faces; };
// Channel lists have the same layout as the geometry lists.
using CUVWPointList = C3DPointList;
using C3DVectorList = C3DPointList;
using CUVWFaceList = C3DFaceList;
using CNormalFaceList = C3DFaceList;

enum _Channel3DType { CHANNEL3D_UVW, CHANNEL3D_SPECIFIC_NORMALS, CHANNEL3D_POINT_NORMALS };

// A channel has its own points, indexed by faces aligned one to one with the geometry faces.
class CChannel {
public:
    CChannel(_Channel3DType type, unsigned id) : type(type), id(id) {}
    virtual ~CChannel() {}
    _Channel3DType type;
    unsigned id;
    C3DPointList points;
    C3DFaceList faces;
};
class CUVWChannel : public CChannel { public: using CChannel::CChannel; };
class CSpecNormalChannel : public CChannel { public: using CChannel::CChannel; };
class CPointNormalChannel : public CChannel { public: using CChannel::CChannel; };
CChannel* CreateChannel(_Channel3DType type, unsigned id);

class CDependentChannels {
public:
    std::vector<std::unique_ptr<CChannel>> channels;
    CChannel* Find(_Channel3DType type, unsigned id) const;
};

// Geometry shared by the instances of an object.
class CMesh {
public:
    C3DPointList points;
    C3DFaceList faces;
    CDependentChannels channels;
    int globalUVW = -1;

    bool Triangulate();
    int Weld(float distance);
    bool UnifyNormals();
    bool FlipNormals();
    bool Clean();
    int Globalize(bool removeOthers);
    void Append(const CMesh& source, const Mat4& transform, int onlyMaterial);
    void SetBox(float x, float y, float z);
private:
    void FlipFace(size_t face);
    void KeepFaces(const std::vector<char>& keep);
    int RemoveUnusedPoints();
};

class C3DBaseObject {
public:
    enum Kind { GEOMETRY, GROUP, DUMMY, CAMERA, LIGHT };
    explicit C3DBaseObject(Kind kind) : kind(kind) {}
    virtual ~C3DBaseObject() {}
    Kind kind;
    std::map<uint32_t, int> customData;
};
class C3DGeomObject : public C3DBaseObject {
public:
    C3DGeomObject() : C3DBaseObject(GEOMETRY), mesh(std::make_shared<CMesh>()) {}
    std::shared_ptr<CMesh> mesh;
};
class C3DGroup : public C3DBaseObject { public: C3DGroup() : C3DBaseObject(GROUP) {} };
class C3DDummy : public C3DBaseObject { public: C3DDummy() : C3DBaseObject(DUMMY) {} };
class C3DLight : public C3DBaseObject { public: C3DLight() : C3DBaseObject(LIGHT) {} };
class C3DCamera : public C3DBaseObject { public: explicit C3DCamera(bool active) : C3DBaseObject(CAMERA), active(active) {} bool active; };

class C3DMaterial {
public:
    int id = 0;
    std::string name, json, substitutionKey, diffuseMap;
    float diffuse[3] = { 0.8f, 0.8f, 0.8f };
    float transparency = 0.0f;
    int64_t guid = 0;
};

class C3DScene;
class C3DSceneNode {
public:
    C3DScene* scene = nullptr;
    C3DSceneNode* parent = nullptr;
    std::vector<C3DSceneNode*> children;
    std::vector<C3DBaseObject*> objects;
    std::string name, collapseName, json, substitutionKey;
    int64_t collapseGuid = 0, guid = 0, parentGuid = 0, instanceGuid = 0;
    bool known = false, hidden = false, selected = false;
    std::vector<std::pair<std::string, std::vector<std::string>>> parameters;
    Mat4 tm = Mat4::Identity();

    C3DGeomObject* GetGeomObject(int index) const;
    void RemoveGeomObjects();
};

// The scene owns every node, object and material made in it until it is deleted;
// nodes and objects taken out of the tree stay allocated, so no handle held by the caller dangles.
class C3DScene {
public:
    C3DScene();
    C3DSceneNode* root;
    std::vector<std::unique_ptr<C3DSceneNode>> nodes;
    std::vector<std::unique_ptr<C3DBaseObject>> objects;
    std::vector<std::unique_ptr<C3DMaterial>> materials;
    float scale = 1.0f;
    bool showHidden = false;

    C3DSceneNode* CreateChildNode(C3DSceneNode* parent);
    template <class T> T* AddObject(C3DSceneNode* node, T* object)
    {
        objects.emplace_back(object);
        node->objects.push_back(object);
        return object;
    }
    C3DMaterial* CreateMaterial();
    const C3DMaterial* FindMaterial(int id) const;
    C3DGeomObject* CreateObjectInstance(C3DGeomObject* object, C3DSceneNode* node);
    int DoOptimisation();
    C3DSceneNode* CollapseNode(C3DSceneNode* node, bool keepLocalTM, uint32_t key);
    void CollapseByMaterial();
    void CollapseByFilter(uint32_t key, const int* ids, const char* const* names, int count);
    bool ShiftLocalTMToParent(C3DSceneNode* node);
private:
    void Prune(C3DSceneNode* node);
};

// The scene as FBX 7.4 ASCII text; relative texture paths are taken from baseDirectory.
std::string WriteFbx(const C3DScene& scene, bool embedTextures, const std::string& baseDirectory);

}
