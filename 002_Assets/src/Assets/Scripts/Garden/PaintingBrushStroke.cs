/*
 * Builds one paint stroke as a procedural mesh of textured square quads, one quad per point passed
 * to Begin or AddVertex. Each call appends to growing vertex, UV and index lists and then rebuilds
 * the whole mesh from them. Awake creates the mesh and a private copy of the stroke material,
 * OnDestroy destroys both, and Color reads and writes that copy's tint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class PaintingBrushStroke : MonoBehaviour
{
    public float Scale { get; set; }
    public Color Color { get { return this.GetComponent<MeshRenderer>().material.color; } set { this.GetComponent<MeshRenderer>().material.color = value; } }

    private Mesh mesh;
    private Material spriteMat;

    private readonly List<Vector3> vertexBuffer = new List<Vector3>(512);
    private readonly List<Vector2> uvBuffer = new List<Vector2>(512);
    private readonly List<Int32> indexBuffer = new List<Int32>(1024);

    private void Awake()
    {
        Scale = 1f;
        mesh = new Mesh();
        mesh.name = "ProceduralMesh";
        gameObject.GetComponent<MeshFilter>().mesh = mesh;

        spriteMat = Instantiate(Resources.Load<Material>("Materials/PaintStrokeMaterial"));
        gameObject.GetComponent<MeshRenderer>().material = spriteMat;
    }

    private void OnDestroy()
    {
        Destroy(mesh);
        Destroy(spriteMat);
    }

    private void CreateQuad(Vector3 origin)
    {
        // The quad spans origin plus or minus Scale in x and y, so Scale is half the side length;
        // the origin's z is read but the vertices are placed at local z 0.
        var x = origin.x;
        var y = origin.y;
        var z = origin.z;

        // offset is the index the first of the four new vertices will get, so the two triangles
        // point at this quad. Example: the third quad has offset 8 and adds the triangles 8,9,10
        // and 8,10,11.
        var offset = vertexBuffer.Count;

            // Up Left == 0
            vertexBuffer.Add(new Vector3(x - Scale, y - Scale, 0));
            // Down Left = 1
            vertexBuffer.Add(new Vector3(x - Scale, y + Scale, 0));
            // Down Right == 2
            vertexBuffer.Add(new Vector3(x + Scale, y + Scale, 0));
            // Up Right == 3
            vertexBuffer.Add(new Vector3(x + Scale, y - Scale, 0));

            uvBuffer.Add(new Vector2(0, 0));
            uvBuffer.Add(new Vector2(0, 1));
            uvBuffer.Add(new Vector2(1, 1));
            uvBuffer.Add(new Vector2(1, 0));

            indexBuffer.Add(offset);
            indexBuffer.Add(offset + 1);
            indexBuffer.Add(offset + 2);
            indexBuffer.Add(offset);
            indexBuffer.Add(offset + 2);
            indexBuffer.Add(offset + 3);
    }

    public void Begin(Vector3 vertex)
    {
        CreateQuad(vertex);
        Apply();
    }

    public void AddVertex(Vector3 vertex)
    {
        CreateQuad(vertex);
        Apply();
    }

    public void End(Vector3 vertex)
    {
    }

    public void Apply()
    {
        // Vertices are set before the triangles, so the indices never point past the current
        // vertex count when Unity checks them.
        mesh.SetVertices(vertexBuffer);
        mesh.SetUVs(0, uvBuffer);
        mesh.SetTriangles(indexBuffer, 0);
    }
}
