// Stand-in for the Unity engine (UnityEngine): the scene of game objects and components, prefab
// cloning, messages found by name, coroutines and the frame loop. A plain replacement that lets the
// game scripts run here, with Engine as the host's side; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SelectionBaseAttribute : Attribute { }

    public class Object
    {
        /// <summary>
        /// Clones the object of original with its children: each component made new through its
        /// constructor, public fields copied, references inside the clone pointed at the clones.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clones = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            source.Clone(null, clones).name += "(Clone)";
            // Only public fields are copied, and arrays or lists are shared with the original
            // unless they are a cloned object; Unity also copies [SerializeField] private fields
            // and gives the clone its own copies of serialized arrays and lists.
            foreach (var pair in clones.Where(p => !(p.Key is GameObject || p.Key is Transform)))
            {
                foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(pair.Key);
                    field.SetValue(pair.Value, value != null && clones.TryGetValue(value, out object clone) ? clone : value);
                }
            }
            return (T)clones[original];
        }

        /// <summary>
        /// Takes a component off its object, or an object and its children out of the scene; a
        /// started behaviour gets OnDestroy, then no more calls.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Removal happens at once here, as with Unity's DestroyImmediate; Unity's Destroy
            // waits until the end of the frame.
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToList())
                    Destroy(child.gameObject);
                foreach (Component part in gameObject.components.ToList())
                    Destroy(part);
                gameObject.transform.Attach(null);
                GameObject.scene.Remove(gameObject);
                return;
            }
            var component = (Component)obj;
            if (component is MonoBehaviour behaviour && behaviour.started)
                Engine.Send(behaviour, "OnDestroy");
            component.destroyed = true;
            component.gameObject.components.Remove(component);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.Live<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.Live<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();

        public string name;
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            scene.Add(this);
        }

        internal bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal static IEnumerable<T> Live<T>()
        {
            return scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToList();
        }

        public static GameObject Find(string name)
        {
            return scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        /// <summary>
        /// Only the flag changes here; Unity also sends OnEnable or OnDisable to the behaviours.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Inactive objects are searched too, here and in GetComponentInParent; by default Unity
        /// returns only components on active objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.children.Count; i++)
                found = transform.children[i].gameObject.GetComponentInChildren<T>();
            return found;
        }

        public T GetComponentInParent<T>()
        {
            T found = GetComponent<T>();
            return found == null && transform.parent != null ? transform.parent.gameObject.GetComponentInParent<T>() : found;
        }

        internal GameObject Clone(Transform parent, Dictionary<object, object> clones)
        {
            var clone = new GameObject(name) { layer = layer, tag = tag, activeSelf = activeSelf };
            clone.transform.Attach(parent);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            clones[this] = clone;
            clones[transform] = clone.transform;
            foreach (Component component in components)
            {
                var copy = (Component)Activator.CreateInstance(component.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                clones[component] = copy;
            }
            foreach (Transform child in transform.children)
                child.gameObject.Clone(clone.transform, clones);
            return clone;
        }
    }

    public class Component : Object
    {
        internal bool destroyed;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>Setting it keeps the world position and rotation.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                Attach(value);
                position = p;
                rotation = r;
            }
        }

        internal void Attach(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 position
        {
            // The parent's scale is left out of position here, unlike Unity.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>Runs the routine to its first yield now, the rest in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            coroutine.Resume();
            return coroutine;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;

        internal void Resume()
        {
            Engine.coroutines.Remove(this);
            if (routine.MoveNext())
            {
                // Anything yielded but WaitForSeconds, a nested coroutine included, waits one
                // frame here; Unity waits for a nested coroutine to finish.
                resumeAt = Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
                Engine.coroutines.Add(this);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    /// <summary>
    /// The host's side of the engine: runs frames and clears the scene.
    /// </summary>
    public static class Engine
    {
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static event Action FrameEnded;
        internal static event Action Cleared;

        /// <summary>
        /// Start on every new active behaviour, then Update, coroutines, LateUpdate, the physics
        /// step, and the end of the input frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<Coroutine> waiting = coroutines.ToList();

            // No Awake is ever sent here, unlike Unity, which calls it when the behaviour is
            // created.
            foreach (MonoBehaviour behaviour in GameObject.Live<MonoBehaviour>().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            Send("Update");
            foreach (Coroutine coroutine in waiting)
            {
                if (Time.time >= coroutine.resumeAt && Alive(coroutine.owner))
                    coroutine.Resume();
            }
            Send("LateUpdate");
            // Bodies step once per frame with its deltaTime, after LateUpdate; Unity steps physics
            // at a fixed timestep, before Update.
            foreach (Rigidbody body in GameObject.Live<Rigidbody>())
                body.Step(deltaTime);
            FrameEnded?.Invoke();
        }

        public static void Clear()
        {
            GameObject.scene.Clear();
            coroutines.Clear();
            Time.time = 0;
            FrameEnded?.Invoke();
            Cleared?.Invoke();
        }

        static bool Alive(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in GameObject.Live<MonoBehaviour>().Where(b => b.started))
                Send(behaviour, message);
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null && Alive(behaviour))
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
