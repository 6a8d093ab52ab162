// Geometry operations of the Gallelia meshes. Channel faces stay aligned one to one with the geometry faces.
#include "gallelia.h"
#include <algorithm>
#include <cmath>
#include <set>

namespace gallelia {

Mat4 Mat4::Identity()
{
    Mat4 r = {};
    r.m[0] = r.m[5] = r.m[10] = r.m[15] = 1.0f;
    return r;
}

Mat4 operator*(const Mat4& a, const Mat4& b)
{
    Mat4 r = {};
    for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
            for (int k = 0; k < 4; k++)
                r.m[i * 4 + j] += a.m[i * 4 + k] * b.m[k * 4 + j];
    return r;
}

Vec3 TransformPoint(const Mat4& m, const Vec3& p)
{
    Vec3 v = TransformVector(m, p);
    return { v.x + m.m[3], v.y + m.m[7], v.z + m.m[11] };
}

Vec3 TransformVector(const Mat4& m, const Vec3& v)
{
    return { m.m[0] * v.x + m.m[1] * v.y + m.m[2] * v.z,
             m.m[4] * v.x + m.m[5] * v.y + m.m[6] * v.z,
             m.m[8] * v.x + m.m[9] * v.y + m.m[10] * v.z };
}

CChannel* CreateChannel(_Channel3DType type, unsigned id)
{
    if (type == CHANNEL3D_UVW)
        return new CUVWChannel(type, id);
    if (type == CHANNEL3D_SPECIFIC_NORMALS)
        return new CSpecNormalChannel(type, id);
    return new CPointNormalChannel(type, id);
}

CChannel* CDependentChannels::Find(_Channel3DType type, unsigned id) const
{
    for (auto& channel : channels)
        if (channel->type == type && channel->id == id)
            return channel.get();
    return nullptr;
}

// Polygons of more than three points become triangle fans; the channel faces are split the same way.
bool CMesh::Triangulate()
{
    bool changed = false;
    std::vector<Face> result;
    std::vector<std::vector<Face>> channelResult(channels.channels.size());
    for (size_t f = 0; f < faces.faces.size(); f++)
    {
        const Face& face = faces.faces[f];
        size_t n = face.index.size();
        changed |= n > 3;
        for (size_t k = 1; k + 1 < n || (n <= 3 && k == 1); k++)
        {
            Face triangle = face;
            if (n > 3)
                triangle.index = { face.index[0], face.index[k], face.index[k + 1] };
            result.push_back(triangle);
            for (size_t c = 0; c < channels.channels.size(); c++)
            {
                const std::vector<Face>& channelFaces = channels.channels[c]->faces.faces;
                Face channelFace = f < channelFaces.size() ? channelFaces[f] : Face();
                if (n > 3 && channelFace.index.size() == n)
                    channelFace.index = { channelFace.index[0], channelFace.index[k], channelFace.index[k + 1] };
                channelResult[c].push_back(channelFace);
            }
        }
    }
    faces.faces.swap(result);
    for (size_t c = 0; c < channels.channels.size(); c++)
        channels.channels[c]->faces.faces.swap(channelResult[c]);
    return changed;
}

// Points closer than the distance are merged into the first of them; returns the number of points removed.
int CMesh::Weld(float distance)
{
    std::vector<Vec3>& p = points.points;
    std::vector<int> order(p.size()), target(p.size(), -1);
    for (size_t i = 0; i < p.size(); i++)
        order[i] = (int)i;
    std::sort(order.begin(), order.end(), [&](int a, int b) { return p[a].x < p[b].x || (p[a].x == p[b].x && a < b); });
    float distance2 = distance * distance;
    for (size_t i = 0; i < order.size(); i++)
    {
        int a = order[i];
        if (target[a] >= 0)
            continue;
        target[a] = a;
        for (size_t j = i + 1; j < order.size() && p[order[j]].x - p[a].x <= distance; j++)
        {
            int b = order[j];
            float dx = p[b].x - p[a].x, dy = p[b].y - p[a].y, dz = p[b].z - p[a].z;
            if (target[b] < 0 && dx * dx + dy * dy + dz * dz <= distance2)
                target[b] = a;
        }
    }
    for (Face& face : faces.faces)
        for (int& index : face.index)
            if (index >= 0 && index < (int)p.size())
                index = target[index];
    return RemoveUnusedPoints();
}

void CMesh::FlipFace(size_t f)
{
    std::reverse(faces.faces[f].index.begin(), faces.faces[f].index.end());
    for (auto& channel : channels.channels)
        if (f < channel->faces.faces.size())
            std::reverse(channel->faces.faces[f].index.begin(), channel->faces.faces[f].index.end());
}

// Faces connected by an edge get the winding of the first face of their part: a shared edge is run
// in opposite directions by the two faces. Returns true when faces were turned.
bool CMesh::UnifyNormals()
{
    std::map<std::pair<int, int>, std::vector<size_t>> edgeFaces;
    std::vector<Face>& all = faces.faces;
    for (size_t f = 0; f < all.size(); f++)
        for (size_t k = 0; k < all[f].index.size(); k++)
        {
            int a = all[f].index[k], b = all[f].index[(k + 1) % all[f].index.size()];
            edgeFaces[{ std::min(a, b), std::max(a, b) }].push_back(f);
        }
    auto runs = [&](const Face& face, int a, int b) {
        for (size_t k = 0; k < face.index.size(); k++)
            if (face.index[k] == a && face.index[(k + 1) % face.index.size()] == b)
                return true;
        return false;
    };
    std::vector<char> seen(all.size(), 0);
    bool flipped = false;
    for (size_t start = 0; start < all.size(); start++)
    {
        if (seen[start])
            continue;
        seen[start] = 1;
        std::vector<size_t> stack = { start };
        while (!stack.empty())
        {
            size_t f = stack.back();
            stack.pop_back();
            for (size_t k = 0; k < all[f].index.size(); k++)
            {
                int a = all[f].index[k], b = all[f].index[(k + 1) % all[f].index.size()];
                for (size_t g : edgeFaces[{ std::min(a, b), std::max(a, b) }])
                {
                    if (seen[g])
                        continue;
                    seen[g] = 1;
                    if (runs(all[g], a, b))
                    {
                        FlipFace(g);
                        flipped = true;
                    }
                    stack.push_back(g);
                }
            }
        }
    }
    return flipped;
}

bool CMesh::FlipNormals()
{
    for (size_t f = 0; f < faces.faces.size(); f++)
        FlipFace(f);
    for (auto& channel : channels.channels)
        if (channel->type != CHANNEL3D_UVW)
            for (Vec3& n : channel->points.points)
                n = { -n.x, -n.y, -n.z };
    return true;
}

void CMesh::KeepFaces(const std::vector<char>& keep)
{
    auto filter = [&](std::vector<Face>& list) {
        size_t out = 0;
        for (size_t f = 0; f < list.size(); f++)
            if (f >= keep.size() || keep[f])
                list[out++] = list[f];
        list.resize(out);
    };
    filter(faces.faces);
    for (auto& channel : channels.channels)
        filter(channel->faces.faces);
}

// Points (and channel points) that no face uses are dropped and the faces renumbered.
int CMesh::RemoveUnusedPoints()
{
    auto compact = [](std::vector<Vec3>& list, std::vector<Face>& faceList) {
        std::vector<int> remap(list.size(), -1);
        for (Face& face : faceList)
            for (int index : face.index)
                if (index >= 0 && index < (int)list.size())
                    remap[index] = 0;
        int count = 0;
        for (size_t i = 0; i < list.size(); i++)
            if (remap[i] == 0)
            {
                remap[i] = count;
                list[count++] = list[i];
            }
        int removed = (int)list.size() - count;
        list.resize(count);
        for (Face& face : faceList)
            for (int& index : face.index)
                if (index >= 0 && index < (int)remap.size())
                    index = remap[index];
        return removed;
    };
    int removed = compact(points.points, faces.faces);
    for (auto& channel : channels.channels)
        compact(channel->points.points, channel->faces.faces);
    return removed;
}

// Drops the degenerate faces (fewer than three distinct points, or a point out of range) and the unused points.
bool CMesh::Clean()
{
    std::vector<char> keep(faces.faces.size(), 1);
    bool dropped = false;
    for (size_t f = 0; f < faces.faces.size(); f++)
    {
        std::set<int> distinct;
        bool outOfRange = false;
        for (int index : faces.faces[f].index)
        {
            outOfRange |= index < 0 || index >= (int)points.points.size();
            distinct.insert(index);
        }
        if (outOfRange || distinct.size() < 3)
            keep[f] = 0, dropped = true;
    }
    KeepFaces(keep);
    return RemoveUnusedPoints() > 0 || dropped;
}

// Makes the first UVW channel global: one UVW point per geometry point, the channel faces equal to the
// geometry faces; points that carry several UVWs are split. Returns the channel id, -1 without UVW channel.
int CMesh::Globalize(bool removeOthers)
{
    CChannel* uvw = nullptr;
    for (auto& channel : channels.channels)
        if (channel->type == CHANNEL3D_UVW && (uvw == nullptr || channel->id < uvw->id))
            uvw = channel.get();
    if (uvw == nullptr)
        return -1;
    std::vector<int> firstUVW(points.points.size(), -1);
    std::map<std::pair<int, int>, int> split;
    std::vector<Vec3> uvwPoints(points.points.size(), Vec3 { 0, 0, 0 });
    for (size_t f = 0; f < faces.faces.size(); f++)
    {
        Face& face = faces.faces[f];
        const Face* channelFace = f < uvw->faces.faces.size() ? &uvw->faces.faces[f] : nullptr;
        for (size_t k = 0; k < face.index.size(); k++)
        {
            int point = face.index[k];
            int u = channelFace && k < channelFace->index.size() ? channelFace->index[k] : -1;
            if (point < 0 || point >= (int)firstUVW.size() || u < 0 || u >= (int)uvw->points.points.size())
                continue;
            if (firstUVW[point] < 0 || firstUVW[point] == u)
            {
                firstUVW[point] = u;
                uvwPoints[point] = uvw->points.points[u];
                continue;
            }
            auto found = split.find({ point, u });
            if (found == split.end())
            {
                found = split.insert({ { point, u }, (int)points.points.size() }).first;
                points.points.push_back(points.points[point]);
                uvwPoints.push_back(uvw->points.points[u]);
            }
            face.index[k] = found->second;
        }
    }
    uvw->points.points = uvwPoints;
    uvw->faces.faces = faces.faces;
    if (removeOthers)
        channels.channels.erase(std::remove_if(channels.channels.begin(), channels.channels.end(),
            [&](const std::unique_ptr<CChannel>& channel) { return channel.get() != uvw; }), channels.channels.end());
    return globalUVW = (int)uvw->id;
}

// Appends the faces of source (those of one material when onlyMaterial >= 0) with their points transformed.
void CMesh::Append(const CMesh& source, const Mat4& transform, int onlyMaterial)
{
    size_t pointOffset = points.points.size(), faceCount = faces.faces.size();
    for (const Vec3& p : source.points.points)
        points.points.push_back(TransformPoint(transform, p));
    std::vector<size_t> taken;
    for (size_t f = 0; f < source.faces.faces.size(); f++)
        if (onlyMaterial < 0 || source.faces.faces[f].material == onlyMaterial)
        {
            Face face = source.faces.faces[f];
            for (int& index : face.index)
                index += (int)pointOffset;
            faces.faces.push_back(face);
            taken.push_back(f);
        }
    for (auto& from : source.channels.channels)
        if (!channels.Find(from->type, from->id))
            channels.channels.emplace_back(CreateChannel(from->type, from->id));
    for (auto& channel : channels.channels)
    {
        const CChannel* from = source.channels.Find(channel->type, channel->id);
        std::vector<Face>& channelFaces = channel->faces.faces;
        int offset = (int)channel->points.points.size();
        if (from)
            for (const Vec3& p : from->points.points)
                channel->points.points.push_back(channel->type == CHANNEL3D_UVW ? p : TransformVector(transform, p));
        else
            channel->points.points.push_back(Vec3 { 0, 0, 0 });
        // faces of the geometry that had no face in this channel point at a zero point
        for (size_t f = channelFaces.size(); f < faceCount; f++)
            channelFaces.push_back(Face { std::vector<int>(faces.faces[f].index.size(), (int)channel->points.points.size() - 1) });
        for (size_t t = 0; t < taken.size(); t++)
        {
            Face face;
            if (from && taken[t] < from->faces.faces.size())
                for (int index : from->faces.faces[taken[t]].index)
                    face.index.push_back(index + offset);
            else
                face.index.assign(faces.faces[faceCount + t].index.size(), (int)channel->points.points.size() - 1);
            channelFaces.push_back(face);
        }
    }
}

// A box of size x, y, z centred on the origin, faces wound outwards.
void CMesh::SetBox(float x, float y, float z)
{
    points.points.clear();
    for (int i = 0; i < 8; i++)
        points.points.push_back({ (i & 1 ? 0.5f : -0.5f) * x, (i & 2 ? 0.5f : -0.5f) * y, (i & 4 ? 0.5f : -0.5f) * z });
    faces.faces = { { { 0, 2, 3, 1 } }, { { 4, 5, 7, 6 } }, { { 0, 1, 5, 4 } },
                    { { 2, 6, 7, 3 } }, { { 0, 4, 6, 2 } }, { { 1, 3, 7, 5 } } };
}

}
