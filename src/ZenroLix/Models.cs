using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

namespace ZenroLix
{
    // Models built in code from primitives: shared materials, parts, colliders and walking blocks.
    internal static class Models
    {
        private static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();

        // One material per key, made on first use.
        public static Material Mat(string key, Color c, float metallic, float smoothness, Color? emission)
        {
            if (Mats.TryGetValue(key, out Material m) && m != null) return m;
            m = new Material(Shader.Find("Standard")) { name = key, color = c };
            m.SetFloat("_Metallic", metallic);
            m.SetFloat("_Glossiness", smoothness);
            if (emission.HasValue)
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", emission.Value);
            }
            Mats[key] = m;
            return m;
        }

        // A primitive child of parent at a local position, scale and rotation. Its own collider is
        // removed unless asked for.
        public static GameObject Prim(PrimitiveType type, Transform parent, Vector3 pos, Vector3 scale, Material m,
                                      Vector3? euler, bool collider)
        {
            var o = GameObject.CreatePrimitive(type);
            o.transform.SetParent(parent, false);
            o.transform.localPosition = pos;
            o.transform.localScale = scale;
            o.transform.localRotation = Quaternion.Euler(euler ?? Vector3.zero);
            o.GetComponent<Renderer>().sharedMaterial = m;
            if (!collider) Object.Destroy(o.GetComponent<Collider>());
            return o;
        }

        public static GameObject NewRoot(string name) => new GameObject(name);

        public static BoxCollider AddBoxCollider(GameObject root, Vector3 centre, Vector3 size)
        {
            var b = root.AddComponent<BoxCollider>();
            b.center = centre;
            b.size = size;
            return b;
        }

        // A carving box, so that people walk around the piece.
        public static void NavBlock(GameObject root, Vector3 centre, Vector3 size)
        {
            var o = root.AddComponent<NavMeshObstacle>();
            o.shape = NavMeshObstacleShape.Box;
            o.center = centre;
            o.size = size;
            o.carving = true;
        }

        // The meshes under t merged into one mesh per material; the parts they came from go.
        public static void Combine(Transform t)
        {
            var toLocal = t.worldToLocalMatrix;
            foreach (var group in t.GetComponentsInChildren<MeshFilter>(true).GroupBy(f => f.GetComponent<Renderer>().sharedMaterial))
            {
                var mesh = new Mesh();
                mesh.CombineMeshes(group.Select(f => new CombineInstance { mesh = f.sharedMesh, transform = toLocal * f.transform.localToWorldMatrix }).ToArray(), true, true);
                var part = new GameObject(group.Key.name);
                part.transform.SetParent(t, false);
                part.AddComponent<MeshFilter>().sharedMesh = mesh;
                part.AddComponent<MeshRenderer>().sharedMaterial = group.Key;
                foreach (var f in group) Object.Destroy(f.gameObject);
            }
        }
    }
}
