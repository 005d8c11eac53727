using UnityEngine;
using Xunit;

public sealed class LandscapeTests : EngineTest
{
    [Fact]
    public void HexPrismMesh_HasCapBevelAndWalls_WithNormalsFacingOut()
    {
        // Building the component is expected to generate the mesh, which the test reads from the
        // private field.
        var landscape = Kit.Go("Landscape").AddComponent<HexLandscape>();
        var mesh = Field<Mesh>(landscape, "_mesh");

        // 6 cap triangles (3 vertices each) + 6 bevel quads + 6 wall quads (4 vertices each)
        Assert.Equal(6 * 3 + 12 * 4, mesh.vertices.Length);
        Assert.Equal(mesh.vertices.Length, mesh.normals.Length);
        // Each quad is two triangles: (6 cap + 12 quads × 2) × 3 = 90 indices.
        Assert.Equal((6 + 12 * 2) * 3, mesh.triangles.Length);

        var middle = new Vector3(0f, 2.5f, 0f);   // half the column height
        // A normal faces out when it has a positive dot product with the vertex's offset from the
        // column's middle.
        for (int i = 0; i < mesh.vertices.Length; i++)
            Assert.True(Vector3.Dot(mesh.normals[i], mesh.vertices[i] - middle) > 0f, $"vertex {i} normal points in");

        var t = mesh.triangles;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = mesh.vertices[t[i]], b = mesh.vertices[t[i + 1]], c = mesh.vertices[t[i + 2]];
            // The face normal given by the winding order must agree with the first corner's stored
            // normal.
            Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), mesh.normals[t[i]]) > 0f, $"triangle {i / 3} winds inward");
        }
    }
}
