// Stand-in for Unity's built-in components. Rendering, sound and particles do nothing but keep their state;
// animations advance their time each frame; GUIText and GUITexture are part of "the screen".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type t) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool castShadows, receiveShadows;
        Material m_material;
        public Material material { get { return m_material ?? (m_material = new Material()); } set { m_material = value; } }
        /// <summary>
        /// In Unity, reading material gives this renderer its own copy of the shared material; here
        /// material and sharedMaterial are one and the same object, so a change made through either
        /// shows in both.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return new[] { material }; } set { if (value.Length > 0) material = value[0]; } }
        public Material[] sharedMaterials { get { return materials; } set { materials = value; } }
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        /// <summary>
        /// This is always a unit box centred on the transform position, whatever the mesh or scale,
        /// whereas Unity computes the bounds from the rendered geometry.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.one); } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public bool updateWhenOffscreen;
    }
    public class TrailRenderer : Renderer { public float time, startWidth, endWidth; }
    public class LineRenderer : Renderer { }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh ?? (sharedMesh = new Mesh()); } set { sharedMesh = value; } }
    }

    public enum ParticleRenderMode { Billboard = 0, Stretch = 3, SortedBillboard = 2, HorizontalBillboard = 4, VerticalBillboard = 5 }
    public class ParticleEmitter : Component
    {
        public bool emit = true;
        public bool enabled = true;
        public float minSize, maxSize, minEnergy, maxEnergy, minEmission, maxEmission;
        int m_count;
        /// <summary>
        /// Particles never expire here, so the count only grows through Emit until ClearParticles,
        /// and it reads 0 whenever emit is false; in Unity, particleCount counts the live particles
        /// whether emit is on or off.
        /// </summary>
        public int particleCount { get { return emit ? m_count : 0; } }
        public void Emit() { m_count++; }
        public void Emit(int count) { m_count += count; }
        public void ClearParticles() { m_count = 0; }
    }
    public class ParticleRenderer : Renderer { public ParticleRenderMode particleRenderMode; }
    public class ParticleAnimator : Component { public bool autodestruct; }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
        public float frameRate = 30f;
        public AnimationEvent[] events = new AnimationEvent[0];
        public void AddEvent(AnimationEvent evt) { events = events.Concat(new[] { evt }).ToArray(); }
    }

    // A call made on the animated object when its clip's time passes `time` (functionName with one of the parameters).
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float time;
        public float speed = 1f;
        public float weight;
        public int layer;
        public bool enabled;
        public WrapMode wrapMode;
        public AnimationBlendMode blendMode;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
        public void AddMixingTransform(Transform mix, bool recursive = true) { }
    }

    // Plays clips by name; the playing states advance each frame and stop at their end unless they loop.
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public AnimationClip[] clips = new AnimationClip[0];
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        readonly List<AnimationState> m_states = new List<AnimationState>();

        List<AnimationState> States
        {
            get
            {
                foreach (AnimationClip c in clips.Concat(new[] { clip }).Where(c => c != null))
                    if (!m_states.Any(s => s.name == c.name)) m_states.Add(new AnimationState { clip = c, name = c.name, wrapMode = c.wrapMode });
                return m_states;
            }
        }
        public AnimationState this[string name] { get { return States.FirstOrDefault(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return States.ToList().GetEnumerator(); }
        public bool isPlaying { get { return States.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
        public int GetClipCount() { return States.Count; }
        public AnimationClip GetClip(string name) { return this[name]?.clip; }
        public void AddClip(AnimationClip c, string newName)
        {
            m_states.RemoveAll(s => s.name == newName);
            m_states.Add(new AnimationState { clip = c, name = newName, wrapMode = c.wrapMode });
        }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState s = this[animation];
            if (s == null) { Debug.Log("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            foreach (AnimationState o in States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
            s.enabled = true;
            s.time = 0f;
            s.weight = 1f;
            return true;
        }
        /// <summary>
        /// No fade takes place: fadeLength is ignored and the clip starts at once, exactly as with
        /// Play, whereas Unity blends over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState s = this[animation];
            if (s != null) { s.enabled = true; s.weight = targetWeight; }
        }
        /// <summary>
        /// This plays the clip at once instead of waiting for the other clips to finish, and it
        /// returns the existing state, whereas Unity returns a separate queued copy of the state.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers) { Play(animation); return this[animation]; }
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers) { return PlayQueued(animation, queue); }
        public void Stop() { foreach (AnimationState s in States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Sample() { }

        internal void Advance(float dt)
        {
            foreach (AnimationState s in m_states.Where(s => s.enabled).ToList())
            {
                float before = s.time;
                s.time += dt * s.speed;
                // Unity picks the event argument by the receiving method's parameter type; here
                // the object parameter wins if it is set, then the string, else the int, so
                // floatParameter is never sent.
                if (s.clip != null)
                    foreach (AnimationEvent ev in s.clip.events.Where(ev => ev.time > before && ev.time <= s.time))
                        gameObject.SendMessage(ev.functionName, ev.objectReferenceParameter != null ? ev.objectReferenceParameter
                            : ev.stringParameter != null ? ev.stringParameter : (object)ev.intParameter, SendMessageOptions.DontRequireReceiver);
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                // Time is never wrapped for Loop or PingPong, so events are matched against an
                // ever-growing time and fire only on the first pass, whereas Unity fires them on
                // every cycle.
                if (s.time >= s.length && mode != WrapMode.Loop && mode != WrapMode.PingPong && mode != WrapMode.ClampForever)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// No sound is played, and isPlaying stays true until Stop or Pause, even after a
        /// non-looping clip has passed its end, where Unity would report false.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Play(ulong delay) { Play(); }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume = 1f) { }
    }
    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f, depth;
        public bool orthographic;
        public Color backgroundColor;
        public int cullingMask = -1;
        public Rect rect = new Rect(0, 0, 1, 1);
        public static Camera main { get { return Engine.AllGameObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); } }
        public float aspect { get { return pixelRect.width / pixelRect.height; } }
        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        public void Render() { }

        // Perspective projection in Unity's conventions: viewport (0,0) bottom-left, (1,1) top-right, z = distance.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            if (orthographic)
                return new Vector3(0.5f + local.x / (2 * orthographicSize * aspect), 0.5f + local.y / (2 * orthographicSize), local.z);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            if (Mathf.Abs(h) < 1e-6f) h = 1e-6f;
            return new Vector3(0.5f + local.x / (2 * h * aspect), 0.5f + local.y / (2 * h), local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelRect.width + pixelRect.x, v.y * pixelRect.height + pixelRect.y, v.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3((p.x - pixelRect.x) / pixelRect.width, (p.y - pixelRect.y) / pixelRect.height, p.z); }
        public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * pixelRect.width + pixelRect.x, p.y * pixelRect.height + pixelRect.y, p.z); }
        public Ray ViewportPointToRay(Vector3 v)
        {
            if (orthographic)
            {
                Vector3 o = transform.TransformPoint(new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, nearClipPlane));
                return new Ray(o, transform.forward);
            }
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 dir = transform.TransformDirection(new Vector3((v.x - 0.5f) * 2 * h * aspect, (v.y - 0.5f) * 2 * h, 1f));
            return new Ray(transform.position, dir);
        }
        public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Ray r = ViewportPointToRay(v);
            return r.origin + r.direction * (v.z / Vector3.Dot(r.direction, transform.forward));
        }
    }
    public class GUILayer : Behaviour { }
    public class Light : Behaviour { public Color color = Color.white; public float intensity = 1f; }
    public class Projector : Behaviour { public float orthographicSize = 1f; public Material material; }

    // GUITexture and GUIText: screen elements placed by transform.position (viewport) plus pixelInset/pixelOffset.
    public class GUIElement : Behaviour
    {
        public bool HitTest(Vector3 screenPosition) { return ScreenRect().Contains(new Vector2(screenPosition.x, screenPosition.y)); }
        public bool HitTest(Vector3 screenPosition, Camera camera) { return HitTest(screenPosition); }
        public Rect GetScreenRect() { return ScreenRect(); }
        public Rect GetScreenRect(Camera camera) { return ScreenRect(); }
        // Bottom-left origin, as Unity's screen space.
        internal virtual Rect ScreenRect()
        {
            Vector3 p = transform.position;
            return new Rect(p.x * Screen.width, p.y * Screen.height, 0, 0);
        }
        internal virtual void RecordPaint() { }
        protected static Rect TopLeft(Rect r) { return new Rect(r.x, Screen.height - r.yMax, r.width, r.height); }
    }
    public class GUITexture : GUIElement
    {
        public Texture texture;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;
        public RectOffset border = new RectOffset();
        internal override Rect ScreenRect()
        {
            Vector3 p = transform.position;
            Vector3 s = transform.lossyScale;
            float w = s.x * Screen.width + pixelInset.width, h = s.y * Screen.height + pixelInset.height;
            float x = p.x * Screen.width - s.x * Screen.width * 0.5f + pixelInset.x;
            float y = p.y * Screen.height - s.y * Screen.height * 0.5f + pixelInset.y;
            return new Rect(x, y, w, h);
        }
        internal override void RecordPaint()
        {
            if (texture != null && color.a > 0) GUI.RecordScreenElement("guitexture", TopLeft(ScreenRect()), null, texture);
        }
    }
    public class GUIText : GUIElement
    {
        public string text = "";
        public Font font;
        public Material material;
        public Color color = Color.white;
        public int fontSize;
        public FontStyle fontStyle;
        public Vector2 pixelOffset;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public float lineSpacing = 1f;
        internal override Rect ScreenRect()
        {
            Vector3 p = transform.position;
            Vector2 size = new GUIStyle { fontSize = fontSize }.CalcSize(new GUIContent(text));
            // Anchor, alignment and lineSpacing are ignored: the position always marks the text's
            // upper-left corner, which Unity does only for the UpperLeft anchor.
            return new Rect(p.x * Screen.width + pixelOffset.x, p.y * Screen.height + pixelOffset.y - size.y, size.x, size.y);
        }
        internal override void RecordPaint()
        {
            if (!string.IsNullOrEmpty(text)) GUI.RecordScreenElement("guitext", TopLeft(ScreenRect()), text, null);
        }
    }
    public enum TextAlignment { Left, Center, Right }
    public class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public int fontSize;
        public float characterSize = 1f;
        public Color color = Color.white;
        public TextAnchor anchor;
        public TextAlignment alignment;
    }

}
