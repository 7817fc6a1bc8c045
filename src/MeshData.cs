/*
 * Holds mesh geometry in serializable lists and copies it to and from a Unity Mesh through arrays;
 * SubMeshData keeps a separate triangle index list.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

[Serializable]
public class MeshData{

    public List<Vector3> vertices = new List<Vector3>();
    public List<int> triangles = new List<int>();
    public List<Vector3> normals = new List<Vector3>();
    public List<Vector2> uv = new List<Vector2>();
    

    /// <summary>
    /// Triangles index into vertices in groups of three, and Unity expects normals and uv to match
    /// the vertex count.
    /// </summary>
    public Mesh ToMesh() {
        return new Mesh()
        {
            vertices = vertices.ToArray(),
            triangles = triangles.ToArray(),
            normals = normals.ToArray(),
            uv = uv.ToArray(),
        };
    }

    /// <summary>
    /// The lists are fresh copies, so editing them leaves the source mesh unchanged.
    /// </summary>
    public static MeshData fromMesh(Mesh mesh) {
        return new MeshData() {
            vertices = mesh.vertices.ToList(),
            triangles = mesh.triangles.ToList(),
            normals = mesh.normals.ToList(),
            uv = mesh.uv.ToList(),
        };
    }
}

public class SubMeshData {
    public List<int> triangles = new List<int>();
}
