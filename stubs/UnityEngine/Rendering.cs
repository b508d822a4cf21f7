// Stands in for the Unity engine: renderers as unit cubes, materials as bags of properties, 3D text, the
// camera, the grid and ray casts against renderer boxes.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, object> pair in source.properties) properties[pair.Key] = pair.Value;
        }

        public Color color { get => properties.TryGetValue("_Color", out object c) ? (Color)c : Color.white; set => properties["_Color"] = value; }

        public bool HasColor(string name) => properties.TryGetValue(name, out object value) && value is Color;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
    }

    // A unit cube under its transform.
    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        bool ownMaterial;

        // The renderer's own material: a copy of the shared one, or a blank one, made on first use.
        public Material material
        {
            get
            {
                if (!ownMaterial) { m_Material = m_Material == null ? new Material() : new Material(m_Material); ownMaterial = true; }
                return m_Material;
            }
            set { m_Material = value; ownMaterial = true; }
        }

        public Bounds bounds
        {
            get
            {
                Vector3 low = Vector3.one * float.MaxValue, high = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = transform.TransformPoint(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
                    low = Vector3.Min(low, corner);
                    high = Vector3.Max(high, corner);
                }
                return new Bounds((low + high) * 0.5f, high - low);
            }
        }
    }

    // Plain 3D text; it shows nothing here.
    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        const float FieldOfView = 60f, ScreenWidth = 1920f, ScreenHeight = 1080f;

        public float depth { get; set; }
        /// <summary>
        /// Fixed at 0.3, which is Unity's default, but unlike Unity it cannot be set.
        /// </summary>
        public float nearClipPlane => 0.3f;

        /// <summary>
        /// Unlike Unity, which takes the first enabled camera tagged MainCamera, this stub checks
        /// no tag.
        /// </summary>
        public static Camera main => Engine.Find<Camera>();

        // A perspective projection with a 60 degree vertical field over a 1920x1080 screen.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Sin(FieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(FieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((pos.x / ScreenWidth * 2f - 1f) * tan * ScreenWidth / ScreenHeight, (pos.y / ScreenHeight * 2f - 1f) * tan, 1f);
            // Unlike Unity, which starts the ray on the near clip plane and uses the camera's own
            // field of view and pixel size, this ray starts at the camera position and uses the
            // fixed constants above.
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public abstract class GridLayout : Behaviour
    {
        public Vector3 cellSize { get; set; } = Vector3.one;

        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            // Unlike Unity's Grid, only the grid's position is used here; its rotation, scale and
            // cell gap are ignored.
            Vector3 p = worldPosition - transform.position;
            return new Vector3Int(Mathf.FloorToInt(p.x / cellSize.x), Mathf.FloorToInt(p.y / cellSize.y), Mathf.FloorToInt(p.z / cellSize.z));
        }

        public Vector3 CellToWorld(Vector3Int cellPosition) =>
            transform.position + new Vector3(cellPosition.x * cellSize.x, cellPosition.y * cellSize.y, cellPosition.z * cellSize.z);
    }

    public sealed class Grid : GridLayout { }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);

        // Hits the nearest renderer box of an active object on the mask; a box holding the origin is skipped.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            foreach (Renderer renderer in Engine.AllComponents<Renderer>())
            {
                if ((layerMask & (1 << renderer.gameObject.layer)) == 0) continue;
                Bounds box = renderer.bounds;
                if (box.Contains(ray.origin) || !Enter(box, ray, out float distance, out int axis) || distance > maxDistance) continue;
                if (found && distance >= hitInfo.distance) continue;
                Vector3 point = ray.GetPoint(distance);
                // The hit lies on the face it entered through.
                point[axis] = ray.direction[axis] > 0 ? box.min[axis] : box.max[axis];
                hitInfo = new RaycastHit { point = point, distance = distance };
                found = true;
            }
            return found;
        }

        static bool Enter(Bounds box, Ray ray, out float near, out int axis)
        {
            near = 0;
            axis = 0;
            float far = float.MaxValue;
            for (int a = 0; a < 3; a++)
            {
                float o = ray.origin[a], d = ray.direction[a];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < box.min[a] || o > box.max[a]) return false;
                    continue;
                }
                float t1 = (box.min[a] - o) / d, t2 = (box.max[a] - o) / d;
                if (Mathf.Min(t1, t2) > near) { near = Mathf.Min(t1, t2); axis = a; }
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            return near <= far && far >= 0;
        }
    }
}
