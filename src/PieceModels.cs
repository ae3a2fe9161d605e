using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace BetterBuildMenu
{
    /// Draws pieces as 3D models. Only meshes are copied, so none of the piece's scripts run.
    internal static class PieceModels
    {
        private const int StillSize = 128;
        private const int LiveSize = 256;
        /// Stills beyond this are dropped, least recently used first.
        private const int MaxStills = 256;
        private const float FieldOfView = 30f;
        private const float StartYaw = -30f;
        private const float TurnSpeed = 30f;
        /// The live model is drawn about thirty times a second rather than every frame.
        private const float LiveFrameTime = 1f / 30f;

        /// <summary>
        /// The rig sits far below the world so its camera is unlikely to see anything but the
        /// copied models.
        /// </summary>
        private static readonly Vector3 s_rigPosition = new Vector3(0f, -20000f, 0f);
        private static readonly Color s_sunColor = new Color(0.9f, 0.87f, 0.82f);
        private static readonly Color s_ambientColor = new Color(0.46f, 0.46f, 0.48f);
        private static readonly int s_sunDirId = Shader.PropertyToID("_SunDir");
        private static readonly int s_sunColorId = Shader.PropertyToID("_SunColor");
        private static readonly int s_ambientColorId = Shader.PropertyToID("_AmbientColor");
        private static readonly int s_wetId = Shader.PropertyToID("_Wet");

        /// <summary>
        /// -1 means the layer has not been looked up yet; GetLayer fills it once and keeps it for
        /// the session.
        /// </summary>
        private static int s_layer = -1;
        /// <summary>
        /// Keyed by prefab name. A null value records a piece that had nothing to draw, so it is
        /// not tried again until evicted.
        /// </summary>
        private static readonly Dictionary<string, RenderTexture> s_stills = new Dictionary<string, RenderTexture>();
        /// <summary>
        /// Most recently used at the front; eviction takes from the back. Holds the same names as
        /// s_stills.
        /// </summary>
        private static readonly LinkedList<string> s_stillsByUse = new LinkedList<string>();

        private static GameObject s_rig;
        private static Camera s_camera;
        private static Light s_keyLight;
        private static Light s_fillLight;

        private static GameObject s_liveModel;
        private static string s_livePiece;
        private static RenderTexture s_liveTexture;
        private static float s_liveYaw;
        private static float s_sinceLiveFrame;

        /// Repairing, removing and terrain tools have no model of their own to show.
        public static bool CanDraw(Piece piece)
        {
            // Unity's overloaded bool conversion also rejects a destroyed piece, not just a null
            // one.
            return piece && !piece.m_repairPiece && !piece.m_removePiece && !piece.GetComponent<TerrainOp>();
        }

        /// A still already rendered for this piece.
        public static bool TryGetStill(Piece piece, out Texture texture)
        {
            texture = null;
            string name = piece.gameObject.name;
            if (!s_stills.TryGetValue(name, out RenderTexture still))
            {
                return false;
            }

            // A render texture can lose its contents, so such a still is dropped and made again.
            if (still && !still.IsCreated())
            {
                DropStill(name);
                return false;
            }

            // Moving the name to the front keeps recently shown stills out of eviction.
            s_stillsByUse.Remove(name);
            s_stillsByUse.AddFirst(name);
            texture = still;
            return true;
        }

        /// Renders the piece once and caches the picture. Returns the still, or null when the
        /// piece has nothing to draw.
        public static Texture MakeStill(Piece piece)
        {
            if (TryGetStill(piece, out Texture existing))
            {
                return existing;
            }

            string name = piece.gameObject.name;
            RenderTexture still = null;
            if (CanDraw(piece))
            {
                SetupRig();

                // Only one model draws at a time, so the live one stands aside for as long as the still draws.
                bool wasLive = s_liveModel && s_liveModel.activeSelf;
                if (s_liveModel)
                {
                    s_liveModel.SetActive(false);
                }

                GameObject model = CopyMeshes(piece.gameObject);
                // The scratch texture carries depth and four-sample antialiasing; the cached still
                // keeps neither, so each cached picture holds only colour at 128 by 128.
                RenderTexture scratch = RenderTexture.GetTemporary(StillSize, StillSize, 24,
                    RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 4);
                try
                {
                    if (TryFrame(model, StartYaw))
                    {
                        still = new RenderTexture(StillSize, StillSize, 0, RenderTextureFormat.ARGB32)
                        { name = "BetterBuildMenu still " + name };
                        still.Create();
                        // Rendering into the multisampled scratch and blitting resolves the
                        // samples into the plain still.
                        Render(scratch);
                        Graphics.Blit(scratch, still);
                    }
                }
                finally
                {
                    // The copy is destroyed at once so it is never drawn with the live model.
                    Object.DestroyImmediate(model);
                    RenderTexture.ReleaseTemporary(scratch);
                    if (s_liveModel)
                    {
                        s_liveModel.SetActive(wasLive);
                    }
                }
            }

            // Null is stored too, so a piece with no drawable mesh is remembered like one with a
            // picture and still counts toward MaxStills.
            s_stills[name] = still;
            s_stillsByUse.AddFirst(name);
            while (s_stills.Count > MaxStills)
            {
                // With 257 entries the least recently used one is dropped, bringing the count back
                // to 256.
                DropStill(s_stillsByUse.Last.Value);
            }
            return still;
        }

        private static void DropStill(string name)
        {
            s_stillsByUse.Remove(name);
            if (s_stills.TryGetValue(name, out RenderTexture still) && still)
            {
                still.Release();
                // Release frees the GPU memory at once; Destroy removes the object itself at the
                // end of the frame.
                Object.Destroy(still);
            }
            s_stills.Remove(name);
        }

        /// Starts the live model for the hovered piece and draws its first frame. null when there is none.
        public static Texture ShowLive(Piece piece)
        {
            if (!CanDraw(piece))
            {
                HideLive();
                return null;
            }

            SetupRig();
            if (!s_liveTexture)
            {
                s_liveTexture = new RenderTexture(LiveSize, LiveSize, 24, RenderTextureFormat.ARGB32)
                { antiAliasing = 4, name = "BetterBuildMenu live" };
                s_liveTexture.Create();
            }

            string name = piece.gameObject.name;
            // A new copy is built only when the hovered piece changes, so hovering the same piece
            // keeps its current turn.
            if (!s_liveModel || s_livePiece != name)
            {
                if (s_liveModel)
                {
                    // Destroy is deferred to the end of the frame, so the old copy is hidden first;
                    // otherwise this render would draw it with the new one.
                    HideLive();
                    Object.Destroy(s_liveModel);
                }
                s_liveModel = CopyMeshes(piece.gameObject);
                s_livePiece = name;
                s_liveYaw = StartYaw;
            }

            s_liveModel.SetActive(true);
            if (!TryFrame(s_liveModel, s_liveYaw))
            {
                HideLive();
                return null;
            }

            Render(s_liveTexture);
            s_sinceLiveFrame = 0f;
            return s_liveTexture;
        }

        /// Turns the live model and redraws at most about thirty times a second.
        public static void UpdateLive(float deltaTime)
        {
            if (!s_liveModel || !s_liveModel.activeSelf)
            {
                return;
            }

            // At 30 degrees a second a full turn takes 12 seconds.
            s_liveYaw += deltaTime * TurnSpeed;
            s_sinceLiveFrame += deltaTime;
            if (s_sinceLiveFrame >= LiveFrameTime)
            {
                // The carry-over is capped at one frame time, so after a long stall at most one
                // extra redraw is due rather than a burst. With delta 0.1: 0.1 - 0.0333 = 0.0667,
                // capped to 0.0333.
                s_sinceLiveFrame = Mathf.Min(s_sinceLiveFrame - LiveFrameTime, LiveFrameTime);
                TryFrame(s_liveModel, s_liveYaw);
                Render(s_liveTexture);
            }
        }

        /// Hides the live model without dropping the cached stills.
        public static void HideLive()
        {
            if (s_liveModel)
            {
                s_liveModel.SetActive(false);
            }
        }

        /// Destroys every cached render, the live model's texture and the rig.
        public static void Clear()
        {
            // The keys are copied first because DropStill removes from the dictionary being
            // walked.
            foreach (string name in new List<string>(s_stills.Keys))
            {
                DropStill(name);
            }
            if (s_liveTexture)
            {
                s_liveTexture.Release();
                Object.Destroy(s_liveTexture);
            }
            if (s_rig)
            {
                Object.Destroy(s_rig);
            }
            s_rig = null;
            s_camera = null;
            s_keyLight = null;
            s_fillLight = null;
            s_liveModel = null;
            s_livePiece = null;
            s_liveTexture = null;
        }

        /// The highest layer without a name, searching down from 31 to 8, or 31 when all are named.
        private static int GetLayer()
        {
            if (s_layer < 0)
            {
                s_layer = 31;
                // Layers 0 to 7 are Unity's built-in layers, so the search stops at 8.
                for (int index = 31; index >= 8; index--)
                {
                    if (string.IsNullOrEmpty(LayerMask.LayerToName(index)))
                    {
                        s_layer = index;
                        break;
                    }
                }
            }
            return s_layer;
        }

        /// A camera and two lights that see only the unused layer at s_rigPosition. The camera is
        /// disabled because it is rendered by hand, and the lights turn on only while it draws.
        private static void SetupRig()
        {
            if (s_rig)
            {
                return;
            }

            // Camera and lights both use this mask so neither the scene nor the game's own lights
            // mix with the models.
            int mask = 1 << GetLayer();

            s_rig = new GameObject("BetterBuildMenu models");
            // The rig survives scene loads; Clear is what destroys it.
            Object.DontDestroyOnLoad(s_rig);
            s_rig.transform.position = s_rigPosition;

            GameObject cameraObject = new GameObject("Camera");
            s_camera = cameraObject.AddComponent<Camera>();
            cameraObject.transform.SetParent(s_rig.transform, false);
            s_camera.enabled = false;
            s_camera.cullingMask = mask;
            s_camera.clearFlags = CameraClearFlags.SolidColor;
            s_camera.backgroundColor = Color.clear;
            s_camera.fieldOfView = FieldOfView;
            s_camera.allowHDR = false;
            s_camera.allowMSAA = true;
            s_camera.useOcclusionCulling = false;

            s_keyLight = CreateLight("Key Light", new Color(1f, 0.95f, 0.88f), 1.1f, mask);
            s_fillLight = CreateLight("Fill Light", new Color(0.75f, 0.82f, 1f), 0.45f, mask);
        }

        private static Light CreateLight(string name, Color color, float intensity, int mask)
        {
            GameObject lightObject = new GameObject(name);
            Light light = lightObject.AddComponent<Light>();
            lightObject.transform.SetParent(s_rig.transform, false);
            light.type = LightType.Directional;
            light.color = color;
            light.intensity = intensity;
            light.cullingMask = mask;
            light.shadows = LightShadows.None;
            light.enabled = false;
            return light;
        }

        /// Copies every shown mesh of the prefab into one GameObject on the unused layer, each placed
        /// relative to the prefab's root.
        private static GameObject CopyMeshes(GameObject prefab)
        {
            int layer = GetLayer();
            // Every copied object sits on the same layer so the rig's camera sees it and the
            // game's cameras do not cull it in.
            GameObject copy = new GameObject("Model " + prefab.name) { layer = layer };
            copy.transform.SetParent(s_rig.transform, false);

            // The worn, broken and wet variants, and every level of detail but the first, are skipped.
            HashSet<Transform> skipped = new HashSet<Transform>();
            if (prefab.TryGetComponent(out WearNTear wearNTear))
            {
                foreach (GameObject altered in new[] { wearNTear.m_worn, wearNTear.m_broken, wearNTear.m_wet })
                {
                    // A variant that is the same object as m_new is the normal look and must stay.
                    if (altered && altered != wearNTear.m_new)
                    {
                        skipped.Add(altered.transform);
                    }
                }
            }
            foreach (LODGroup group in prefab.GetComponentsInChildren<LODGroup>(true))
            {
                LOD[] lods = group.GetLODs();
                if (lods.Length == 0)
                {
                    continue;
                }
                // A renderer listed in the first level as well as a later one is kept.
                HashSet<Renderer> kept = new HashSet<Renderer>(lods[0].renderers);
                for (int index = 1; index < lods.Length; index++)
                {
                    foreach (Renderer renderer in lods[index].renderers)
                    {
                        if (renderer && !kept.Contains(renderer))
                        {
                            skipped.Add(renderer.transform);
                        }
                    }
                }
            }

            // Each copy is placed relative to the prefab root, so the prefab's own position,
            // rotation and scale in the world drop out.
            Matrix4x4 fromPrefab = prefab.transform.worldToLocalMatrix;
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Mesh mesh;
                if (renderer is SkinnedMeshRenderer skinned)
                {
                    mesh = skinned.sharedMesh;
                }
                else if (renderer is MeshRenderer && renderer.TryGetComponent(out MeshFilter filter))
                {
                    mesh = filter.sharedMesh;
                }
                else
                {
                    continue;
                }

                // Disabled renderers, and everything under a disabled ancestor, stay out of the picture.
                if (!mesh || !renderer.enabled || !IsShown(renderer.transform, prefab.transform, skipped))
                {
                    continue;
                }

                GameObject child = new GameObject(renderer.name) { layer = layer };
                child.transform.SetParent(copy.transform, false);

                // lossyScale cannot represent shear, so a mesh under skewed non-uniform parents
                // may come out slightly off.
                Matrix4x4 matrix = fromPrefab * renderer.transform.localToWorldMatrix;
                child.transform.localPosition = matrix.GetColumn(3);
                child.transform.localRotation = matrix.rotation;
                child.transform.localScale = matrix.lossyScale;

                child.AddComponent<MeshFilter>().sharedMesh = mesh;
                MeshRenderer copyRenderer = child.AddComponent<MeshRenderer>();
                // Materials are shared, not copied, so anything that edits them would change the
                // game's pieces too.
                copyRenderer.sharedMaterials = renderer.sharedMaterials;
                // The lights cast no shadows anyway; turning them off on the renderer skips the
                // shadow work.
                copyRenderer.shadowCastingMode = ShadowCastingMode.Off;
                copyRenderer.receiveShadows = false;
            }
            return copy;
        }

        private static bool IsShown(Transform transform, Transform root, HashSet<Transform> skipped)
        {
            // Only the path up to the prefab root is checked; whether the prefab itself is active
            // does not matter.
            for (; transform && transform != root; transform = transform.parent)
            {
                if (!transform.gameObject.activeSelf || skipped.Contains(transform))
                {
                    return false;
                }
            }
            return true;
        }

        /// Places the camera slightly above the model, turned by yaw about the vertical, at a
        /// distance that fits the model's bounds into the picture.
        private static bool TryFrame(GameObject model, float yaw)
        {
            Renderer[] renderers = model.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return false;
            }

            // Starting from the first renderer's bounds keeps the empty default bounds at the
            // origin from stretching the box toward it.
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer renderer in renderers)
            {
                bounds.Encapsulate(renderer.bounds);
            }

            Vector3 center = bounds.center;
            // The floor of 0.1 keeps the distance above zero for a model with no size.
            float radius = Mathf.Max(bounds.extents.magnitude, 0.1f);
            // The bounding sphere just fits when distance is radius / sin(half the field of view);
            // with 30 degrees that is radius / 0.259, about 3.86 radius, then 0.9 of it, about
            // 3.48 radius, so the model fills the frame and may clip a little at the edges.
            float fitDistance = radius / Mathf.Sin(FieldOfView * Mathf.Deg2Rad * 0.5f) * 0.9f;
            // The camera rises 18 degrees above the model and turns round it as yaw grows.
            Vector3 direction = Quaternion.Euler(0f, -yaw, 0f) * Quaternion.Euler(18f, 180f, 0f) * Vector3.back;
            s_camera.transform.position = center + direction * fitDistance;
            s_camera.transform.LookAt(center);

            // The clipping range follows the bounds.
            s_camera.nearClipPlane = Mathf.Max(0.02f, fitDistance - radius * 1.5f);
            s_camera.farClipPlane = fitDistance + radius * 1.5f;
            return true;
        }

        /// Draws the model into one texture. While this runs the scene's fog and ambient light and
        /// the game's light globals are replaced by the menu's. Everything is put back in a finally.
        private static void Render(RenderTexture target)
        {
            Quaternion keyRotation = s_camera.transform.rotation * Quaternion.Euler(30f, -35f, 0f);
            s_keyLight.transform.rotation = keyRotation;
            s_fillLight.transform.rotation = s_camera.transform.rotation * Quaternion.Euler(10f, 145f, 0f);

            bool fog = RenderSettings.fog;
            AmbientMode ambientMode = RenderSettings.ambientMode;
            Color ambient = RenderSettings.ambientLight;
            SphericalHarmonicsL2 ambientProbe = RenderSettings.ambientProbe;
            // The game's globals are read first so they can be put back after this frame.
            Vector4 sunDir = Shader.GetGlobalVector(s_sunDirId);
            Color sunColor = Shader.GetGlobalColor(s_sunColorId);
            Color ambientColor = Shader.GetGlobalColor(s_ambientColorId);
            float wet = Shader.GetGlobalFloat(s_wetId);

            RenderSettings.fog = false;
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = s_ambientColor;

            // The sun direction follows the key light.
            Shader.SetGlobalVector(s_sunDirId, -(keyRotation * Vector3.forward));
            Shader.SetGlobalColor(s_sunColorId, s_sunColor);
            Shader.SetGlobalColor(s_ambientColorId, s_ambientColor);
            // Wetness is cleared so a model is never drawn wet because of the weather outside.
            Shader.SetGlobalFloat(s_wetId, 0f);
            try
            {
                s_keyLight.enabled = true;
                s_fillLight.enabled = true;
                s_camera.targetTexture = target;
                s_camera.Render();
            }
            finally
            {
                s_camera.targetTexture = null;
                s_keyLight.enabled = false;
                s_fillLight.enabled = false;
                RenderSettings.fog = fog;
                RenderSettings.ambientMode = ambientMode;
                RenderSettings.ambientLight = ambient;
                RenderSettings.ambientProbe = ambientProbe;
                Shader.SetGlobalVector(s_sunDirId, sunDir);
                Shader.SetGlobalColor(s_sunColorId, sunColor);
                Shader.SetGlobalColor(s_ambientColorId, ambientColor);
                Shader.SetGlobalFloat(s_wetId, wet);
            }
        }
    }
}
