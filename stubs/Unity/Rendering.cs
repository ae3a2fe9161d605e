// Stands in for Unity: cameras, lights, renderers, meshes, materials, LOD groups, shader globals
// and render settings. Nothing is drawn; the data the plugin reads and writes is kept.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public enum AmbientMode { Skybox = 0, Flat = 3 }

    // The ambient probe is only saved and put back by the plugin, so it carries no coefficients.
    public struct SphericalHarmonicsL2
    {
    }
}

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public enum LightType { Directional, Point }

    public enum LightShadows { None }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float fieldOfView = 60f;
        public bool allowHDR = true;
        public bool allowMSAA = true;
        public bool useOcclusionCulling = true;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public RenderTexture targetTexture;

        /// <summary>
        /// An empty body here: nothing is drawn and targetTexture is left as it was, where Unity
        /// renders the camera's view into its target.
        /// </summary>
        public void Render()
        {
        }
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public int cullingMask = -1;
        public LightShadows shadows = LightShadows.None;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        // The world box around the mesh's 8 corners; a renderer with no mesh gives an empty box at its position.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = null;
                if (this is SkinnedMeshRenderer skinned)
                {
                    mesh = skinned.sharedMesh;
                }
                else if (this is MeshRenderer && TryGetComponent(out MeshFilter filter))
                {
                    mesh = filter.sharedMesh;
                }
                if (!mesh)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }

                Matrix4x4 matrix = transform.localToWorldMatrix;
                Vector3 c = mesh.bounds.center;
                Vector3 e = mesh.bounds.extents;
                Bounds result = new Bounds(matrix.MultiplyPoint3x4(c - e), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    result.Encapsulate(matrix.MultiplyPoint3x4(c + corner));
                }
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Material : Object
    {
    }

    public struct LOD
    {
        public Renderer[] renderers;

        /// <summary>
        /// The transition height is dropped here; Unity's LOD keeps it in its
        /// screenRelativeTransitionHeight field.
        /// </summary>
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] lods = new LOD[0];

        public LOD[] GetLODs()
        {
            return (LOD[])lods.Clone();
        }

        public void SetLODs(LOD[] value)
        {
            lods = (LOD[])value.Clone();
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, Vector4> s_vectors = new Dictionary<int, Vector4>();
        private static readonly Dictionary<int, Color> s_colors = new Dictionary<int, Color>();
        private static readonly Dictionary<int, float> s_floats = new Dictionary<int, float>();

        private Shader()
        {
        }

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }

        public static void SetGlobalVector(int id, Vector4 value) => s_vectors[id] = value;
        public static Vector4 GetGlobalVector(int id) => s_vectors.GetValueOrDefault(id);
        public static void SetGlobalColor(int id, Color value) => s_colors[id] = value;
        public static Color GetGlobalColor(int id) => s_colors.GetValueOrDefault(id);
        public static void SetGlobalFloat(int id, float value) => s_floats[id] = value;
        public static float GetGlobalFloat(int id) => s_floats.GetValueOrDefault(id);
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static SphericalHarmonicsL2 ambientProbe;
    }

    public struct LayerMask
    {
        // Unity names layers 0, 1, 2, 4 and 5 itself; the rest are unnamed here.
        private static readonly string[] s_builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only the built-in names are known here, where Unity also returns the names a project
        /// gives its own layers.
        /// </summary>
        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < s_builtIn.Length ? s_builtIn[layer] : "";
        }
    }
}
