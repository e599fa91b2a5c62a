// Stand-in for UnityEngine.Mesh and MeshFilter: a mesh keeps its vertices, uvs and triangles (one submesh) and its
// bounds (recomputed when vertices or triangles are set, as in Unity); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        int[] m_Triangles = new int[0];
        Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { SetVertices(value ?? new Vector3[0]); } }
        /// <summary>
        /// Unity logs an error when the uv array's length differs from the vertex count; this
        /// setter takes any length.
        /// </summary>
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { SetTriangles(value ?? new int[0], 0); } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        public void SetVertices(List<Vector3> inVertices) { SetVertices(inVertices.ToArray()); }
        void SetVertices(Vector3[] v)
        {
            m_Vertices = (Vector3[])v.Clone();
            RecalculateBounds();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Unity accepts uv channels 0 to 7; this stub throws for any channel other than 0.
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel), "The stand-in keeps uv channel 0 only.");
            m_UV = uvs.ToArray();
        }

        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh); }
        void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh != 0) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            if (triangles.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            foreach (int i in triangles)
                if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
            m_Triangles = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        internal Mesh sharedMeshOrNull { get { return m_Mesh; } }
        /// <summary>As in Unity, a filter without a mesh gets a new empty one.</summary>
        public Mesh mesh { get { return m_Mesh != null ? m_Mesh : (m_Mesh = new Mesh()); } set { m_Mesh = value; } }
    }
}
