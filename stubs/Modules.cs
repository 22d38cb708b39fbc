// Stand-in for the Unity engine (not the engine itself): UI widgets, TextMeshPro text, scene
// loading, the video player and the navigation agent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        internal void Invoke()
        {
            foreach (var l in listeners.ToList())
            {
                try { l(); }
                catch (Exception e) { Engine.Report(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class RawImage : Behaviour
    {
        public Texture texture { get; set; }
    }

    public class Slider : Behaviour
    {
        float current;
        internal float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        /// <summary>Kept within minValue..maxValue.</summary>
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
        public Transform fillRect { get; set; }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>Clicks the host fed this frame reach the enabled buttons on active objects of that name.</summary>
        internal static void ClickPending()
        {
            foreach (string name in Input.Clicks)
            {
                var button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.enabled && b.name == name);
                if (button == null) Console.WriteLine($"(no button '{name}' on screen)");
                else button.onClick.Invoke();
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        internal int buildIndex { get; set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene
        {
            buildIndex = Engine.activeScene,
            name = Engine.Scenes.TryGetValue(Engine.activeScene, out var s) ? s.name : ""
        };

        /// <summary>Loads at the end of the frame, or at once outside one.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (!Engine.Scenes.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError($"Cannot load scene: Invalid scene index ({sceneBuildIndex}) - not in the build settings.");
                return;
            }
            Engine.RequestScene(sceneBuildIndex);
        }

        public static void LoadScene(string sceneName)
        {
            foreach (var s in Engine.Scenes)
                if (s.Value.name == sceneName) { Engine.RequestScene(s.Key); return; }
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
        }
    }
}

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraBackPlane, RenderTexture }
    public enum VideoAspectRatio { NoScaling, FitInside }

    /// <summary>A blank placeholder clip: only a length.</summary>
    public class VideoClip : Object
    {
        public double length { get; }
        public VideoClip(string name, double length) { this.name = name; this.length = length; }
    }

    /// <summary>Prepares on a later frame, then plays its clip for the clip's length.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Camera targetCamera { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public bool playOnAwake { get; set; }
        public bool skipOnDrop { get; set; }
        public bool waitForFirstFrame { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        double time;

        int prepareFrame = -1;
        bool playWhenPrepared;

        public void Prepare()
        {
            if (!isPrepared) prepareFrame = Time.frameCount;
        }

        public void Play()
        {
            if (isPrepared) isPlaying = true;
            else { playWhenPrepared = true; Prepare(); }
        }

        public void Stop()
        {
            isPlaying = false;
            playWhenPrepared = false;
            time = 0;
        }

        internal override void EngineTick()
        {
            if (prepareFrame >= 0 && Time.frameCount > prepareFrame)
            {
                prepareFrame = -1;
                if (clip == null)
                {
                    errorReceived?.Invoke(this, "VideoPlayer cannot play: no clip is set.");
                    return;
                }
                isPrepared = true;
                if (playWhenPrepared) { playWhenPrepared = false; isPlaying = true; }
            }
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < clip.length) return;
            isPlaying = false;
            loopPointReached?.Invoke(this);
        }
    }
}

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, HighQualityObstacleAvoidance }

    public struct NavMeshHit
    {
        public Vector3 position { get; internal set; }
    }

    /// <summary>The whole world is one flat walkable plane at height 0.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// This stub ignores areaMask and samples a flat plane at height 0, while Unity samples the
        /// baked NavMesh for the given areas.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Mathf.Abs(sourcePosition.y) <= maxDistance;
        }
    }

    /// <summary>Walks its transform in a straight line toward its destination at its speed.</summary>
    public class NavMeshAgent : Behaviour
    {
        Vector3 destination;
        public bool hasPath { get; private set; }
        /// <summary>
        /// Always false in this stub; in Unity it is true while a path asked for by SetDestination
        /// is still being computed.
        /// </summary>
        public bool pathPending => false;
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public bool isStopped { get; set; }
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public Vector3 velocity { get; set; }

        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                Vector3 d = destination - transform.position;
                return new Vector3(d.x, 0f, d.z).magnitude;
            }
        }

        /// <summary>
        /// This stub always returns true and does no pathfinding; Unity returns false when the
        /// request fails, for one when the agent is not on a NavMesh.
        /// </summary>
        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        internal override void EngineTick()
        {
            if (isStopped || !hasPath || remainingDistance <= stoppingDistance)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 d = destination - transform.position;
            Vector3 dir = new Vector3(d.x, 0f, d.z).normalized;
            float step = Mathf.Min(speed * Time.deltaTime, remainingDistance);
            velocity = dir * speed;
            transform.position += dir * step;
        }
    }
}
