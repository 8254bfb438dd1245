// Stand-in for the Unity engine's scene parts: camera, renderers, colliders and raycasts, animator,
// audio and particles. What would be seen or heard is printed through Host.Log.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    // A perspective camera of a fixed 1280x720 screen, looking along its transform's forward (+z).
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public int pixelWidth { get { return 1280; } }
        public int pixelHeight { get { return 720; } }

        public static Camera main
        {
            get { return Host.Objects.Where(o => o.CompareTag("MainCamera")).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }

        private float Half { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }
        private float Aspect { get { return (float)pixelWidth / pixelHeight; } }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 local = new Vector3((p.x / pixelWidth * 2 - 1) * Half * Aspect, (p.y / pixelHeight * 2 - 1) * Half, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((l.x / l.z / (Half * Aspect) + 1) / 2 * pixelWidth, (l.y / l.z / Half + 1) / 2 * pixelHeight, l.z);
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader that carries the given name, whereas Unity's Shader.Find
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        /// <summary>
        /// The shader argument is ignored, whereas a Unity material is built on the shader it is
        /// given.
        /// </summary>
        public Material(Shader shader) { }
    }

    // Bounds of renderers and colliders are the box of the object's position and scale.
    public class Renderer : Component
    {
        public Material material = new Material(null);
        public Bounds bounds { get { return new Bounds(transform.position, transform.localScale); } }
    }

    public class Collider : Component
    {
        public Bounds bounds { get { return new Bounds(transform.position, transform.localScale); } }
    }

    public class MeshCollider : Collider { }

    public class BoxCollider : Collider { }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        // The nearest active collider on the ray.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            // A ray that starts inside a box hits it at distance 0 here, whereas Unity's Raycast
            // does not detect a collider that contains the ray's origin; mesh colliders are tested
            // as boxes too.
            hit = new RaycastHit { distance = float.MaxValue };
            foreach (Collider c in Host.Objects.SelectMany(o => o.components.OfType<Collider>()))
            {
                float? d = Enter(ray, c.bounds);
                if (d < hit.distance)
                    hit = new RaycastHit { collider = c, distance = d.Value };
            }
            return hit.collider != null;
        }

        private static float? Enter(Ray r, Bounds b)
        {
            float near = 0, far = float.MaxValue;
            float[] o = { r.origin.x, r.origin.y, r.origin.z }, d = { r.direction.x, r.direction.y, r.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z }, hi = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                        return null;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far ? near : (float?)null;
        }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    // Every state plays for one second; Play, a new controller or the object's activation restart it.
    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        private float time;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                Restart(value?.name);
            }
        }

        public void Play(string stateName) { Restart(stateName); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { normalizedTime = time }; }
        /// <summary>
        /// Always false here, whereas a Unity animator reports true while it blends between states.
        /// </summary>
        public bool IsInTransition(int layer) { return false; }

        private void Restart(string state)
        {
            time = 0;
            if (state != null && !Host.building && gameObject.activeInHierarchy)
                Host.Log("[animation] " + name + ": " + state);
        }

        internal override void Activate() { Restart(controller?.name); }
        internal override void Tick(float step) { time += step * Time.timeScale; }
    }

    // isPlaying holds until the clip's length has passed.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        private float left;

        public bool isPlaying { get { return left > 0; } }

        public void Play()
        {
            if (clip == null)
                return;
            left = clip.length;
            Host.Log(string.Format(CultureInfo.InvariantCulture, "[music] {0} at {1:0.##}", clip.name, volume));
        }

        public void PlayOneShot(AudioClip shot, float volumeScale)
        {
            if (shot == null)
                return;
            left = Math.Max(left, shot.length);
            Host.Log(string.Format(CultureInfo.InvariantCulture, "[sound] {0} at {1:0.##}", shot.name, volume * volumeScale));
        }

        public void Stop()
        {
            if (left > 0)
                Host.Log("[music stops] " + clip?.name);
            left = 0;
        }

        internal override void Tick(float step) { left -= step; }
    }

    public class ParticleSystem : Component
    {
        public void Play() { Host.Log("[particles] " + name); }
    }
}
