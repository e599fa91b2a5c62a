// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and LineRenderer: they keep their values
// (materials, enabled, positions...); nothing is drawn. As in Unity, Renderer.material(s) gives this renderer's own
// copy of its shared material the first time it is read (a renderer without materials gets a blank one).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        bool m_HasLocalBounds;
        Bounds m_LocalBounds;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>Enabled on an active object, with a corner or the centre of its bounds inside an enabled camera's view.</summary>
        public bool isVisible
        {
            get
            {
                // Unity counts a renderer as visible whenever something needs to render it, for
                // example when it only casts shadows. This stub only tests nine points of the
                // bounds against each camera's screen rect. A wall whose corners and centre all
                // lie off screen, while its middle crosses the view, is therefore not visible
                // here.
                if (!m_Enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                Vector3 min = b.min, max = b.max;
                var points = new[]
                {
                    b.center, min, max, new Vector3(min.x, min.y, max.z), new Vector3(min.x, max.y, min.z), new Vector3(max.x, min.y, min.z),
                    new Vector3(min.x, max.y, max.z), new Vector3(max.x, min.y, max.z), new Vector3(max.x, max.y, min.z),
                };
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    Rect r = cam.rect;
                    Rect pixels = new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
                    foreach (Vector3 p in points)
                    {
                        Vector3 s = cam.WorldToScreenPoint(p);
                        if (s.z >= cam.nearClipPlane && s.z <= cam.farClipPlane && pixels.Contains(new Vector2(s.x, s.y))) return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Bounds in the object's own space: set, or the mesh's (none: a point at the pivot).</summary>
        public Bounds localBounds
        {
            get { return m_HasLocalBounds ? m_LocalBounds : LocalMeshBounds(); }
            set { m_LocalBounds = value; m_HasLocalBounds = true; }
        }

        Bounds LocalMeshBounds()
        {
            MeshFilter f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            return f != null && f.sharedMeshOrNull != null ? f.sharedMeshOrNull.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>World-space box around localBounds.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Transform t = transform;
                if (t == null) return local;
                Vector3 min = local.min, max = local.max;
                var world = new Bounds(t.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
                return world;
            }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                return Instance(0);
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                var result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++) result[i] = Instance(i);
                return result;
            }
            set { sharedMaterials = value; }
        }

        Material Instance(int index)
        {
            Material m = m_Materials[index];
            if (m != null && ReferenceEquals(m.m_InstanceOwner, this)) return m;
            Material copy = m != null ? new Material(m) { name = m.name + " (Instance)" } : new Material();
            copy.m_InstanceOwner = this;
            return m_Materials[index] = copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        Transform[] m_Bones = new Transform[0];
        Transform m_RootBone;
        Dictionary<int, float> m_BlendShapeWeights = new Dictionary<int, float>();

        public Transform[] bones { get { return (Transform[])m_Bones.Clone(); } set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); } }
        public Transform rootBone { get { return m_RootBone; } set { m_RootBone = value; } }

        public void SetBlendShapeWeight(int index, float value) { m_BlendShapeWeights[index] = value; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];
        float m_StartWidth = 1f, m_EndWidth = 1f;
        Color m_StartColor = Color.white, m_EndColor = Color.white;

        /// <summary>
        /// Unity's startColor can also be set; here only SetColors changes it.
        /// </summary>
        public Color startColor { get { return m_StartColor; } }

        public void SetWidth(float start, float end) { m_StartWidth = start; m_EndWidth = end; }
        public void SetColors(Color start, Color end) { m_StartColor = start; m_EndColor = end; }
        public void SetVertexCount(int count) { Array.Resize(ref m_Positions, Math.Max(0, count)); }
        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
        }
    }
}
