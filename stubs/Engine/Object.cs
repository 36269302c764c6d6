// Stand-in of the Unity engine's object model (Object, GameObject, Component, Transform,
// MonoBehaviour): only what the launcher's scripts and the start use, behaving as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; } = "";
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null)) EngineLoop.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Clones the object with its children and components; references to parts of
        /// the original point at the clone's parts.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject clone = Serialization.CloneTree(source, parent);
            clone.name = source.name + "(Clone)";
            if (clone.activeInHierarchy) EngineLoop.AwakeTree(clone);
            if (original is Component oc) return (T)(Object)clone.GetComponent(oc.GetType());
            return (T)(Object)clone;
        }

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;

        public GameObject() : this("GameObject") { }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, unlike Unity, which gives a plain
            // Transform unless a UI component needs one.
            transform = new RectTransform();
            transform.Attach(this);
            components.Add(transform);
            EngineLoop.roots.Add(this);
            foreach (Type t in componentTypes) AddComponent(t);
        }

        internal GameObject(string name, bool bare) { this.name = name; }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transform.parent == null ? !isAsset && !destroyed : transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (!was && activeInHierarchy) EngineLoop.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform)) return transform;
            var component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Serialization.ApplyDefaults(component);
            components.Add(component);
            if (activeInHierarchy) EngineLoop.Awake(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        /// <summary>Stand-in helper: marks the object as an asset outside the running scene
        /// (a prefab), which is never updated; Instantiate puts its clones in the scene.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.isAsset = true;
            EngineLoop.roots.Remove(go);
            return go;
        }
    }

    public class Component : Object
    {
        GameObject owner;
        internal bool awoken, started;

        internal void Attach(GameObject go) { owner = go; }
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public new string name { get => owner.name; set => owner.name = value; }
        /// <summary>
        /// Each component keeps its own tag here, unlike Unity, where Component.tag reads and
        /// writes the GameObject's one tag.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
        public void Invoke(string methodName, float time) => EngineLoop.StartCoroutine(this, InvokeLater(methodName, time));

        IEnumerator InvokeLater(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            EngineLoop.SendMessage(this, methodName);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.ApplyDefaults(asset);
            return asset;
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] internal Transform parentValue;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        /// <summary>
        /// A plain field not linked to localRotation, unlike Unity, where each one updates the
        /// other.
        /// </summary>
        public Vector3 localEulerAngles;

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored: localPosition is kept as it is, unlike Unity, which
            // adjusts it to keep the world position when the flag is true.
            if (parentValue == newParent) return;
            bool was = gameObject.activeInHierarchy;
            if (parentValue != null) parentValue.children.Remove(this); else EngineLoop.roots.Remove(gameObject);
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
            else if (!gameObject.isAsset) EngineLoop.roots.Add(gameObject);
            if (!was && gameObject.activeInHierarchy) EngineLoop.AwakeTree(gameObject);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentValue == null ? EngineLoop.roots.IndexOf(gameObject) : parentValue.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root object is left in place here, unlike Unity, which reorders root objects in
            // the scene.
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Math.Clamp(index, 0, parentValue.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>
        /// Only direct children are matched by exact name; a path with '/' finds nothing, unlike
        /// Unity.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        /// <summary>World position: children of a parent stack downwards by their heights, as a
        /// vertical layout group places them.</summary>
        public Vector3 position
        {
            get
            {
                if (parentValue == null) return localPosition;
                float offset = 0;
                foreach (Transform sibling in parentValue.children)
                {
                    if (sibling == this) break;
                    if (sibling.gameObject.activeSelf && sibling is RectTransform r) offset += r.sizeDelta.y;
                }
                // Scale and rotation play no part here, unlike Unity.
                return parentValue.position + localPosition + new Vector3(0, -offset, 0);
            }
            set => localPosition = parentValue == null ? value : value - parentValue.position;
        }

        /// <summary>
        /// Only subtracts positions, ignoring rotation and scale, unlike Unity.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        public Vector2 anchorMin, anchorMax, pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Always starts at (0, 0), unlike Unity, whose rect is offset by the pivot, for example
        /// (-50, -20) for a 100 by 40 rect with a centred pivot.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// Empty here: nothing is recalculated.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float waitUntil;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; }
}
