/*
 * Appends a fresh vertex and normal for every corner that AddTriangle or AddQuad is given, and
 * records triangle indices pointing at those new vertices. Generate works on copies of the three
 * lists and returns a new Mesh each call. The collected shapes are left untouched, so Generate can
 * be called again with other flags or after adding more shapes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects triangles and quads with per-vertex normals and builds a Mesh.
/// Every shape gets its own vertices (hard edges); weldNormals merges vertices at
/// equal positions and averages their normals, flipNormals turns the mesh inside out.
/// </summary>
public sealed class MeshGenerator
{
    private readonly string _name;
    private readonly List<Vector3> _vertices = new List<Vector3>();
    private readonly List<Vector3> _normals = new List<Vector3>();
    private readonly List<int> _triangles = new List<int>();

    public MeshGenerator(string name)
    {
        _name = name;
    }

    public void AddTriangle(Vector3 a, Vector3 b, Vector3 c, Vector3 na, Vector3 nb, Vector3 nc)
    {
        int i = AddVertex(a, na);
        AddVertex(b, nb);
        AddVertex(c, nc);
        // AddVertex returns the index of the vertex it appended, so i, i + 1 and i + 2 are the
        // three corners just added.
        _triangles.Add(i); _triangles.Add(i + 1); _triangles.Add(i + 2);
    }

    // Quad a-b-c-d as triangles (a, b, c) and (a, c, d).
    public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d,
                        Vector3 na, Vector3 nb, Vector3 nc, Vector3 nd)
    {
        int i = AddVertex(a, na);
        AddVertex(b, nb);
        AddVertex(c, nc);
        AddVertex(d, nd);
        _triangles.Add(i); _triangles.Add(i + 1); _triangles.Add(i + 2);
        // For the first quad this gives indices 0, 1, 2 and 0, 2, 3.
        _triangles.Add(i); _triangles.Add(i + 2); _triangles.Add(i + 3);
    }

    public void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 n)
        => AddQuad(a, b, c, d, n, n, n, n);

    public Mesh Generate(bool flipNormals, bool weldNormals)
    {
        var vertices = new List<Vector3>(_vertices);
        var normals = new List<Vector3>(_normals);
        var triangles = new List<int>(_triangles);

        if (weldNormals)
        {
            var weldedVertices = new List<Vector3>();
            var normalSums = new List<Vector3>();
            // Lookup goes through Vector3.Equals, which compares components exactly, so positions
            // that differ only by float rounding are not merged.
            var indexOf = new Dictionary<Vector3, int>();
            var remap = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                if (!indexOf.TryGetValue(vertices[i], out int w))
                {
                    w = weldedVertices.Count;
                    indexOf[vertices[i]] = w;
                    weldedVertices.Add(vertices[i]);
                    normalSums.Add(Vector3.zero);
                }
                // Normals are summed here and normalized at the end. A corner shared by faces with
                // normals (0,1,0) and (1,0,0) sums to (1,1,0) and ends as about (0.71, 0.71, 0).
                normalSums[w] += normals[i];
                remap[i] = w;
            }
            // Rewrites every index from its original vertex to the welded vertex at the same
            // position.
            for (int i = 0; i < triangles.Count; i++)
                triangles[i] = remap[triangles[i]];
            vertices = weldedVertices;
            normals = normalSums.ConvertAll(n => n.normalized);
        }

        if (flipNormals)
        {
            for (int i = 0; i < normals.Count; i++)
                normals[i] = -normals[i];
            for (int t = 0; t < triangles.Count; t += 3)
                (triangles[t + 1], triangles[t + 2]) = (triangles[t + 2], triangles[t + 1]);
        }

        return new Mesh
        {
            name = _name,
            vertices = vertices.ToArray(),
            normals = normals.ToArray(),
            triangles = triangles.ToArray(),
        };
    }

    private int AddVertex(Vector3 position, Vector3 normal)
    {
        _vertices.Add(position);
        _normals.Add(normal);
        return _vertices.Count - 1;
    }
}
