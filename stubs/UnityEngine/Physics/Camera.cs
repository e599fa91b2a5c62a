// Stand-in for UnityEngine.Camera: projection from its transform (looking along +z), field of view (or orthographic
// size), viewport rect and Screen size; Camera.main is the first enabled camera tagged "MainCamera". Nothing is drawn.
namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.LiveObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_Components)
                        if (c is Camera cam && !cam.m_Destroyed && cam.enabled) return cam;
                }
                return null;
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        /// <summary>Viewport rect (0..1 of the screen).</summary>
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public float aspect { get { Rect p = PixelRect(); return p.height > 0f ? p.width / p.height : 1f; } }

        Rect PixelRect()
        {
            float x = Mathf.Clamp01(m_Rect.x), y = Mathf.Clamp01(m_Rect.y);
            float w = Mathf.Clamp01(m_Rect.x + m_Rect.width) - x, h = Mathf.Clamp01(m_Rect.y + m_Rect.height) - y;
            return new Rect(x * Screen.width, y * Screen.height, w * Screen.width, h * Screen.height);
        }

        /// <summary>Half the view's height at distance depth in front of the camera.</summary>
        float HalfHeight(float depth)
        {
            return m_Orthographic ? m_OrthographicSize : depth * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>Pixels (x, y) and the distance in front of the camera (z).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 l = Quaternion.Inverse(t.rotation) * (position - t.position);
            Rect p = PixelRect();
            float hy = HalfHeight(l.z), hx = hy * aspect;
            return new Vector3(p.x + (l.x / hx + 1f) * 0.5f * p.width, p.y + (l.y / hy + 1f) * 0.5f * p.height, l.z);
        }

        /// <summary>The world point under pixel (x, y) at distance z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            Rect p = PixelRect();
            float nx = (position.x - p.x) / p.width * 2f - 1f, ny = (position.y - p.y) / p.height * 2f - 1f;
            float hy = HalfHeight(position.z), hx = hy * aspect;
            return t.position + t.rotation * new Vector3(nx * hx, ny * hy, position.z);
        }

        /// <summary>From the near plane under the pixel, away from the camera (along forward when orthographic).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            return new Ray(origin, m_Orthographic ? transform.forward : origin - transform.position);
        }
    }
}
