// Stand-in for the engine's camera, renderers, textures, text, audio, video and physics: they keep
// their state and do the geometry the project's files ask for (no drawing, no sound). Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A plain perspective camera looking along its forward axis.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        /// <summary>
        /// These stay at 1920 by 1080 unless a caller changes them, while in Unity they are
        /// read-only and follow the screen or the target texture.
        /// </summary>
        public int pixelWidth = 1920, pixelHeight = 1080;
        float aspect { get { return (float)pixelWidth / pixelHeight; } }
        float halfHeight { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }

        /// <summary>The first enabled camera of an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject root in EngineHost.roots.ToArray())
                    foreach (Camera c in root.GetComponentsInChildren<Camera>())
                        if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            float h = halfHeight * l.z;
            return new Vector3(0.5f + l.x / (2 * h * aspect), 0.5f + l.y / (2 * h), l.z);
        }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            Vector3 d = new Vector3((screen.x / pixelWidth - 0.5f) * 2 * halfHeight * aspect, (screen.y / pixelHeight - 0.5f) * 2 * halfHeight, 1);
            // The ray starts at the camera's position here, while Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * d);
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { ARGB32, RGBA32 }

    public class Texture2D : Texture
    {
        public IntPtr nativeTexture { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from a PNG's header; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        public static Texture2D CreateExternalTexture(int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
        {
            return new Texture2D(width, height) { nativeTexture = nativeTex };
        }
        public void UpdateExternalTexture(IntPtr nativeTex) { nativeTexture = nativeTex; }
    }

    public class Material
    {
        public Texture mainTexture;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0; }
        internal Material Copy() { Material m = (Material)MemberwiseClone(); return m; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
        /// <summary>
        /// Both names give the same object here, while Unity's material getter makes a per-renderer
        /// copy of the shared material on first use and returns that copy.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        internal override Component Copy(GameObject owner)
        {
            Renderer r = (Renderer)base.Copy(owner);
            r.material = material.Copy();
            return r;
        }
    }
    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
    }

    /// <summary>Hit as a box of its object's position, rotation and scale.</summary>
    public class Collider : Component
    {
        public bool enabled = true;

        internal bool Intersect(Ray ray, out float distance)
        {
            distance = float.MaxValue;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 s = transform.lossyScale, o = inv * (ray.origin - transform.position), d = inv * ray.direction;
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float half = Math.Max(Math.Abs(s[i]), 1e-4f) / 2;
                if (Math.Abs(d[i]) < 1e-9f) { if (Math.Abs(o[i]) > half) return false; continue; }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            // A ray that starts inside the box hits it at distance 0 here, while Unity's raycasts
            // do not detect a collider that contains the ray's origin.
            distance = near;
            return true;
        }
    }
    public class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        /// <summary>The nearest enabled collider of an active object along the ray.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.MaxValue)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.MaxValue)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (GameObject root in EngineHost.roots.ToArray())
                foreach (Collider c in root.GetComponentsInChildren<Collider>())
                    if (c.enabled && c.Intersect(ray, out float t) && t < hitInfo.distance && t <= maxDistance)
                        hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, distance = t, collider = c };
            return hitInfo.collider != null;
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>
    /// Keeps the url, the play state and the volume; it renders nothing. A clip of the length the host
    /// gives (seconds of game time; 0 never ends) stops at its end and raises loopPointReached.
    /// </summary>
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public string url;
        public double length;
        double played;
        float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Pause() { isPlaying = false; }
        void Update()
        {
            if (!isPlaying || length <= 0 || (played += Time.deltaTime) < length) return;
            isPlaying = false;
            played = 0;
            if (loopPointReached != null) loopPointReached(this);
        }
        /// <summary>
        /// The track index is ignored and one volume serves all tracks, while Unity keeps a
        /// separate volume for each audio track.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { this.volume = volume; }
        public float GetDirectAudioVolume(ushort trackIndex) { return volume; }
    }
}
