// FBX 7.4 ASCII writer of a Gallelia scene.
#include "gallelia.h"
#include <algorithm>
#include <cctype>
#include <cmath>
#include <fstream>
#include <iterator>
#include <locale>
#include <sstream>

namespace gallelia {

namespace {

std::string Quote(const std::string& text)
{
    std::string out = "\"";
    for (char c : text)
        out += c == '"' ? std::string("&quot;") : c == '\n' ? std::string("&#10;") : c == '\r' ? std::string() : std::string(1, c);
    return out + "\"";
}

// A custom data key as its four-character code ('REVI') when it is one, else as its number.
std::string KeyName(uint32_t key)
{
    std::string code;
    for (int shift = 24; shift >= 0; shift -= 8)
        code += (char)((key >> shift) & 0xFF);
    return std::all_of(code.begin(), code.end(), [](char c) { return std::isalnum((unsigned char)c); }) ? code : std::to_string(key);
}

std::string Base64(const std::string& data)
{
    static const char* digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    std::string out;
    for (size_t i = 0; i < data.size(); i += 3)
    {
        uint32_t n = (uint8_t)data[i] << 16;
        if (i + 1 < data.size()) n |= (uint8_t)data[i + 1] << 8;
        if (i + 2 < data.size()) n |= (uint8_t)data[i + 2];
        out += digits[(n >> 18) & 63];
        out += digits[(n >> 12) & 63];
        out += i + 1 < data.size() ? digits[(n >> 6) & 63] : '=';
        out += i + 2 < data.size() ? digits[n & 63] : '=';
    }
    return out;
}

class FbxWriter {
public:
    FbxWriter(const C3DScene& scene, bool embed, const std::string& baseDirectory)
        : scene(scene), embed(embed), baseDirectory(baseDirectory)
    {
        objects.imbue(std::locale::classic());
        objects.precision(9);
    }

    std::string Write()
    {
        for (auto& material : scene.materials)
            WriteMaterial(*material);
        WriteNode(*scene.root, 0);
        std::ostringstream out;
        out.imbue(std::locale::classic());
        out << "; FBX 7.4.0 project file\n; Written by DalnoRo.Framework Gallelia\n\n"
            << "FBXHeaderExtension:  {\n\tFBXHeaderVersion: 1003\n\tFBXVersion: 7400\n\tCreator: \"DalnoRo.Framework Gallelia\"\n}\n"
            << "GlobalSettings:  {\n\tVersion: 1000\n\tProperties70:  {\n"
            << "\t\tP: \"UpAxis\", \"int\", \"Integer\", \"\",2\n\t\tP: \"UpAxisSign\", \"int\", \"Integer\", \"\",1\n"
            << "\t\tP: \"FrontAxis\", \"int\", \"Integer\", \"\",1\n\t\tP: \"FrontAxisSign\", \"int\", \"Integer\", \"\",-1\n"
            << "\t\tP: \"CoordAxis\", \"int\", \"Integer\", \"\",0\n\t\tP: \"CoordAxisSign\", \"int\", \"Integer\", \"\",1\n"
            << "\t\tP: \"UnitScaleFactor\", \"double\", \"Number\", \"\"," << scene.scale << "\n\t}\n}\n"
            << "Definitions:  {\n\tVersion: 100\n\tCount: " << 1 + models + attributes + geometries + materials + textures + videos << "\n"
            << "\tObjectType: \"GlobalSettings\" {\n\t\tCount: 1\n\t}\n";
        const std::pair<const char*, int> types[] = { { "Model", models }, { "NodeAttribute", attributes }, { "Geometry", geometries },
            { "Material", materials }, { "Texture", textures }, { "Video", videos } };
        for (auto& type : types)
            if (type.second)
                out << "\tObjectType: \"" << type.first << "\" {\n\t\tCount: " << type.second << "\n\t}\n";
        out << "}\nObjects:  {\n" << objects.str() << "}\nConnections:  {\n" << connections.str() << "}\n";
        return out.str();
    }

private:
    const C3DScene& scene;
    bool embed;
    std::string baseDirectory;
    std::ostringstream objects, connections;
    int64_t nextId = 1000000;
    int models = 0, attributes = 0, geometries = 0, materials = 0, textures = 0, videos = 0;
    std::map<const CMesh*, int64_t> geometryIds;
    std::map<int, int64_t> materialIds;

    void Connect(int64_t child, int64_t parent, const char* property = nullptr)
    {
        connections << "\tC: \"" << (property ? "OP" : "OO") << "\"," << child << "," << parent;
        if (property)
            connections << ", \"" << property << "\"";
        connections << "\n";
    }

    void Property(const char* name, const std::string& value)
    {
        objects << "\t\t\tP: \"" << name << "\", \"KString\", \"\", \"U\", " << Quote(value) << "\n";
    }

    template <class T> void Array(const char* name, const std::vector<T>& values, const std::string& indent = "\t\t")
    {
        objects << indent << name << ": *" << values.size() << " {\n" << indent << "\ta: ";
        for (size_t i = 0; i < values.size(); i++)
            objects << (i ? "," : "") << values[i];
        objects << "\n" << indent << "}\n";
    }

    int64_t MaterialId(int id)
    {
        auto found = materialIds.find(id);
        if (found != materialIds.end())
            return found->second;
        C3DMaterial fallback;
        fallback.id = id;
        fallback.name = "Default";
        return WriteMaterial(fallback);
    }

    int64_t WriteMaterial(const C3DMaterial& material)
    {
        int64_t id = materialIds[material.id] = nextId++;
        materials++;
        std::string name = material.name.empty() ? "Material_" + std::to_string(material.id) : material.name;
        objects << "\tMaterial: " << id << ", " << Quote("Material::" + name) << ", \"\" {\n\t\tVersion: 102\n"
                << "\t\tShadingModel: \"phong\"\n\t\tMultiLayer: 0\n\t\tProperties70:  {\n"
                << "\t\t\tP: \"DiffuseColor\", \"Color\", \"\", \"A\"," << material.diffuse[0] << "," << material.diffuse[1] << "," << material.diffuse[2] << "\n"
                << "\t\t\tP: \"TransparencyFactor\", \"Number\", \"\", \"A\"," << material.transparency << "\n"
                << "\t\t\tP: \"Opacity\", \"double\", \"Number\", \"\"," << 1.0f - material.transparency << "\n";
        if (material.guid)
            Property("ObjectGUID", std::to_string(material.guid));
        if (!material.json.empty())
            Property("JsonData", material.json);
        if (!material.substitutionKey.empty())
            Property("SubstitutionKey", material.substitutionKey);
        objects << "\t\t}\n\t}\n";
        if (!material.diffuseMap.empty())
            WriteTexture(material.diffuseMap, name, id);
        return id;
    }

    void WriteTexture(const std::string& path, const std::string& name, int64_t materialId)
    {
        std::string file = path;
        for (char& c : file)
            c = c == '\\' ? '/' : c;
        if (file[0] != '/' && !baseDirectory.empty())
            file = baseDirectory + "/" + file;
        int64_t textureId = nextId++, videoId = nextId++;
        textures++;
        videos++;
        objects << "\tTexture: " << textureId << ", " << Quote("Texture::" + name) << ", \"\" {\n"
                << "\t\tType: \"TextureVideoClip\"\n\t\tVersion: 202\n\t\tTextureName: " << Quote("Texture::" + name) << "\n"
                << "\t\tMedia: " << Quote("Video::" + name) << "\n\t\tFileName: " << Quote(file) << "\n"
                << "\t\tRelativeFilename: " << Quote(path) << "\n\t}\n"
                << "\tVideo: " << videoId << ", " << Quote("Video::" + name) << ", \"Clip\" {\n\t\tType: \"Clip\"\n"
                << "\t\tProperties70:  {\n\t\t\tP: \"Path\", \"KString\", \"XRefUrl\", \"\", " << Quote(file) << "\n\t\t}\n"
                << "\t\tUseMipMap: 0\n\t\tFilename: " << Quote(file) << "\n\t\tRelativeFilename: " << Quote(path) << "\n";
        std::ifstream in(file, std::ios::binary);
        if (embed && in)
            objects << "\t\tContent: , \"" << Base64(std::string(std::istreambuf_iterator<char>(in), {})) << "\"\n";
        objects << "\t}\n";
        Connect(videoId, textureId);
        Connect(textureId, materialId, "DiffuseColor");
    }

    int64_t WriteGeometry(const CMesh& mesh, const std::string& name)
    {
        auto found = geometryIds.find(&mesh);
        if (found != geometryIds.end())
            return found->second;
        int64_t id = geometryIds[&mesh] = nextId++;
        geometries++;
        objects << "\tGeometry: " << id << ", " << Quote("Geometry::" + name) << ", \"Mesh\" {\n";
        std::vector<float> vertices;
        for (const Vec3& p : mesh.points.points)
            vertices.insert(vertices.end(), { p.x, p.y, p.z });
        Array("Vertices", vertices);
        std::vector<int> polygonVertices, materialIndex;
        std::vector<int> used;
        for (const Face& face : mesh.faces.faces)
        {
            for (size_t k = 0; k < face.index.size(); k++)
                polygonVertices.push_back(k + 1 < face.index.size() ? face.index[k] : -face.index[k] - 1);
            size_t slot = std::find(used.begin(), used.end(), face.material) - used.begin();
            if (slot == used.size())
                used.push_back(face.material);
            materialIndex.push_back((int)slot);
        }
        Array("PolygonVertexIndex", polygonVertices);
        objects << "\t\tGeometryVersion: 124\n";
        int uvLayers = 0;
        for (auto& channel : mesh.channels.channels)
        {
            if (channel->type != CHANNEL3D_UVW)
                continue;
            objects << "\t\tLayerElementUV: " << uvLayers++ << " {\n\t\t\tVersion: 101\n\t\t\tName: \"UVChannel_" << channel->id << "\"\n"
                    << "\t\t\tMappingInformationType: \"ByPolygonVertex\"\n\t\t\tReferenceInformationType: \"IndexToDirect\"\n";
            std::vector<float> uv;
            for (const Vec3& p : channel->points.points)
                uv.insert(uv.end(), { p.x, p.y });
            uv.insert(uv.end(), { 0.0f, 0.0f });
            std::vector<int> uvIndex;
            for (size_t f = 0; f < mesh.faces.faces.size(); f++)
                for (size_t k = 0; k < mesh.faces.faces[f].index.size(); k++)
                {
                    bool aligned = f < channel->faces.faces.size() && k < channel->faces.faces[f].index.size();
                    uvIndex.push_back(aligned ? channel->faces.faces[f].index[k] : (int)channel->points.points.size());
                }
            Array("UV", uv, "\t\t\t");
            Array("UVIndex", uvIndex, "\t\t\t");
            objects << "\t\t}\n";
        }
        objects << "\t\tLayerElementMaterial: 0 {\n\t\t\tVersion: 101\n\t\t\tName: \"\"\n"
                << "\t\t\tMappingInformationType: \"ByPolygon\"\n\t\t\tReferenceInformationType: \"IndexToDirect\"\n";
        Array("Materials", materialIndex, "\t\t\t");
        objects << "\t\t}\n\t\tLayer: 0 {\n\t\t\tVersion: 100\n"
                << "\t\t\tLayerElement:  {\n\t\t\t\tType: \"LayerElementMaterial\"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n";
        if (uvLayers)
            objects << "\t\t\tLayerElement:  {\n\t\t\t\tType: \"LayerElementUV\"\n\t\t\t\tTypedIndex: 0\n\t\t\t}\n";
        objects << "\t\t}\n\t}\n";
        return id;
    }

    // Materials are connected to a model in the order of their first face, as the geometry indexes them.
    void ConnectMaterials(const CMesh& mesh, int64_t modelId)
    {
        std::vector<int> used;
        for (const Face& face : mesh.faces.faces)
            if (std::find(used.begin(), used.end(), face.material) == used.end())
            {
                used.push_back(face.material);
                Connect(MaterialId(face.material), modelId);
            }
    }

    int64_t WriteModel(const C3DSceneNode& node, const std::string& name, const Mat4& tm, const C3DGeomObject* geometry, int64_t parentId)
    {
        int64_t id = nextId++;
        models++;
        // a camera or a light object makes the model a "Camera" or "Light" with its node attribute
        const char* type = geometry ? "Mesh" : "Null";
        for (const C3DBaseObject* object : node.objects)
            if (object->kind == C3DBaseObject::CAMERA || object->kind == C3DBaseObject::LIGHT)
                type = object->kind == C3DBaseObject::CAMERA ? "Camera" : "Light";
        if (!geometry && type[0] != 'N')
        {
            attributes++;
            objects << "\tNodeAttribute: " << nextId << ", " << Quote(std::string("NodeAttribute::") + name) << ", \"" << type
                    << "\" {\n\t\tTypeFlags: \"" << type << "\"\n\t}\n";
            Connect(nextId++, id);
        }
        objects << "\tModel: " << id << ", " << Quote("Model::" + name) << ", \"" << type << "\""
                << " {\n\t\tVersion: 232\n\t\tProperties70:  {\n";
        // local transform as translation, XYZ Euler rotation (degrees) and scaling
        float sx = std::sqrt(tm.m[0] * tm.m[0] + tm.m[4] * tm.m[4] + tm.m[8] * tm.m[8]);
        float sy = std::sqrt(tm.m[1] * tm.m[1] + tm.m[5] * tm.m[5] + tm.m[9] * tm.m[9]);
        float sz = std::sqrt(tm.m[2] * tm.m[2] + tm.m[6] * tm.m[6] + tm.m[10] * tm.m[10]);
        float determinant = tm.m[0] * (tm.m[5] * tm.m[10] - tm.m[6] * tm.m[9]) - tm.m[1] * (tm.m[4] * tm.m[10] - tm.m[6] * tm.m[8])
                          + tm.m[2] * (tm.m[4] * tm.m[9] - tm.m[5] * tm.m[8]);
        if (determinant < 0)
            sx = -sx;
        const float degrees = 57.2957795f;
        float r20 = sx ? tm.m[8] / sx : 0, r21 = sy ? tm.m[9] / sy : 0, r22 = sz ? tm.m[10] / sz : 1;
        float r10 = sx ? tm.m[4] / sx : 0, r00 = sx ? tm.m[0] / sx : 1;
        objects << "\t\t\tP: \"Lcl Translation\", \"Lcl Translation\", \"\", \"A\"," << tm.m[3] << "," << tm.m[7] << "," << tm.m[11] << "\n"
                << "\t\t\tP: \"Lcl Rotation\", \"Lcl Rotation\", \"\", \"A\"," << std::atan2(r21, r22) * degrees + 0.0f << ","
                << std::asin(std::max(-1.0f, std::min(1.0f, -r20))) * degrees + 0.0f << "," << std::atan2(r10, r00) * degrees + 0.0f << "\n"
                << "\t\t\tP: \"Lcl Scaling\", \"Lcl Scaling\", \"\", \"A\"," << sx << "," << sy << "," << sz << "\n";
        if (node.hidden)
            objects << "\t\t\tP: \"Visibility\", \"Visibility\", \"\", \"A\",0\n";
        if (node.guid)
            Property("ObjectGUID", std::to_string(node.guid));
        if (node.instanceGuid)
            Property("InstanceGUID", std::to_string(node.instanceGuid));
        if (!node.json.empty())
            Property("JsonData", node.json);
        if (!node.substitutionKey.empty())
            Property("SubstitutionKey", node.substitutionKey);
        for (auto& parameter : node.parameters)
        {
            std::string values;
            for (const std::string& value : parameter.second)
                values += (values.empty() ? "" : "|") + value;
            Property(("Parameter|" + parameter.first).c_str(), values);
        }
        if (geometry)
            for (auto& data : geometry->customData)
                objects << "\t\t\tP: " << Quote(KeyName(data.first)) << ", \"int\", \"Integer\", \"U\"," << data.second << "\n";
        objects << "\t\t}\n\t\tShading: T\n\t\tCulling: \"CullingOff\"\n\t}\n";
        Connect(id, parentId);
        if (geometry)
        {
            Connect(WriteGeometry(*geometry->mesh, name), id);
            ConnectMaterials(*geometry->mesh, id);
        }
        return id;
    }

    void WriteNode(const C3DSceneNode& node, int64_t parentId)
    {
        if (node.hidden && !scene.showHidden)
            return;
        std::string name = node.name.empty() ? "Node" : node.name;
        int64_t id = WriteModel(node, name, node.tm, node.GetGeomObject(0), parentId);
        for (int i = 1; const C3DGeomObject* geometry = node.GetGeomObject(i); i++)
            WriteModel(C3DSceneNode(), name + "_" + std::to_string(i), Mat4::Identity(), geometry, id);
        for (const C3DSceneNode* child : node.children)
            WriteNode(*child, id);
    }
};

}

std::string WriteFbx(const C3DScene& scene, bool embedTextures, const std::string& baseDirectory)
{
    return FbxWriter(scene, embedTextures, baseDirectory).Write();
}

}
