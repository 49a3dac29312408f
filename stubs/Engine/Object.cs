// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform and RectTransform. It holds only the members that the plug-in, the game
// stand-in, the example and the tests call. Layout is plain 2D translation: no rotation, scale 1.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Base of every engine object. Once destroyed it compares equal to null, as the
    /// engine's objects do.</summary>
    public class Object
    {
        private string _name = "";
        private bool _destroyed;

        public virtual string name
        {
                get { return _name; }
                set { _name = value; }
        }

        public static bool operator ==(Object a, Object b)
        {
                bool aGone = a is null || a._destroyed;
                bool bGone = b is null || b._destroyed;
                if (aGone || bGone) return aGone && bGone;
                return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
                return !(a == b);
        }

        public override bool Equals(object other)
        {
                return other is Object o ? this == o : other is null && _destroyed;
        }

        public override int GetHashCode()
        {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        /// <summary>Copies the object with its children and components. A copied component's
        /// field that pointed into the original points at the copy; an event field gets a new,
        /// empty event, since listeners added at run time are not copied.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                GameObject copy = CloneTree(original, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, map);
                copy.transform.SetParent(parent, worldPositionStays);
                return copy;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
                GameObject copy = new GameObject(original.name, original.transform.GetType());
                copy.layer = original.layer;
                copy.SetActive(original.activeSelf);
                map[original] = copy;
                map[original.transform] = copy.transform;
                foreach (Component c in original.Components)
                {
                        if (c is Transform) continue;
                        Component clone = (Component)Activator.CreateInstance(c.GetType(), true);
                        copy.Attach(clone);
                        map[c] = clone;
                }
                for (int i = 0; i < original.transform.childCount; i++)
                    CloneTree(original.transform.GetChild(i).gameObject, map).transform.SetParent(copy.transform, false);
                return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
                // The owner and the hierarchy (fields of Object, Component, Transform) belong to the copy.
                for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                {
                        if (t == typeof(Transform)) continue;
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                                object value = f.GetValue(from);
                                Object target;
                                if (value is Object && map.TryGetValue((Object)value, out target)) value = target;
                                else if (value is UnityEvent) value = Activator.CreateInstance(value.GetType());
                                f.SetValue(to, value);
                        }
                }
        }

        /// <summary>Detaches the object and destroys it with its children and components, calling
        /// each MonoBehaviour's OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
                if (obj == null) return;
                GameObject go = obj as GameObject;
                if (go != null)
                {
                        go.transform.SetParent(null, false);
                        go.DestroyTree();
                        return;
                }
                Component c = (Component)obj;
                if (c is Transform) return;
                c.gameObject.Components.Remove(c);
                c.Gone();
        }

        /// <summary>Marks the object destroyed, after a MonoBehaviour's OnDestroy ran.</summary>
        internal void Gone()
        {
                if (this is MonoBehaviour) Call(this, "OnDestroy");
                _destroyed = true;
        }

        /// <summary>Calls a message method without parameters, private ones included, as the engine
        /// calls Awake, Update and OnDestroy.</summary>
        internal static void Call(object target, string method)
        {
                for (Type t = target.GetType(); t != null; t = t.BaseType)
                {
                        MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (m == null) continue;
                        try { m.Invoke(target, null); }
                        catch (TargetInvocationException e) { throw e.InnerException; }
                        return;
                }
        }
    }

    /// <summary>An object in the scene: a transform, components and child objects.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public int layer;

        public Transform transform { get; private set; }

        /// <summary>Adds the given components in order; with RectTransform among them the object's
        /// transform is a RectTransform.</summary>
        public GameObject(string name, params Type[] components)
        {
                this.name = name;
                transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
                Attach(transform);
                foreach (Type type in components) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public bool activeSelf
        {
                get { return _active; }
        }

        public bool activeInHierarchy
        {
                get { return _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
                _active = value;
        }

        public T GetComponent<T>()
        {
                foreach (Component c in Components) if (c is T) return (T)(object)c;
                return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
                return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds a component; a MonoBehaviour's Awake runs at once, as in the engine.</summary>
        public Component AddComponent(Type type)
        {
                Component c = (Component)Activator.CreateInstance(type, true);
                Attach(c);
                if (c is MonoBehaviour) Call(c, "Awake");
                return c;
        }

        internal void Attach(Component c)
        {
                c.Owner = this;
                Components.Add(c);
        }

        /// <summary>The object's and its descendants' components, depth first; inactive objects
        /// are skipped unless includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
                List<T> found = new List<T>();
                Collect(found, includeInactive);
                return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
                T[] found = GetComponentsInChildren<T>(includeInactive);
                return found.Length > 0 ? found[0] : default(T);
        }

        private void Collect<T>(List<T> into, bool includeInactive)
        {
                if (!includeInactive && !activeInHierarchy) return;
                foreach (Component c in Components) if (c is T) into.Add((T)(object)c);
                for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.Collect(into, includeInactive);
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
                foreach (Component c in Components.ToArray()) if (c is MonoBehaviour) Call(c, methodName);
        }

        internal void DestroyTree()
        {
                for (int i = transform.childCount - 1; i >= 0; i--) transform.GetChild(i).gameObject.DestroyTree();
                foreach (Component c in Components.ToArray()) c.Gone();
                Gone();
        }
    }

    /// <summary>A part of a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject Owner;

        public GameObject gameObject
        {
                get { return Owner; }
        }

        public Transform transform
        {
                get { return Owner.transform; }
        }

        public override string name
        {
                get { return Owner.name; }
                set { Owner.name = value; }
        }

        public T GetComponent<T>()
        {
                return Owner.GetComponent<T>();
        }

        /// <summary>The first T on this object or one of its parents.</summary>
        public T GetComponentInParent<T>()
        {
                for (Transform t = transform; !(t is null); t = t.parent)
                {
                        T found = t.gameObject.GetComponent<T>();
                        if (found != null) return found;
                }
                return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
                return Owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
                return Owner.GetComponentInChildren<T>(includeInactive);
        }
    }

    /// <summary>A component that can be switched off.</summary>
    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>Base of scripts; the engine calls their Awake, Update and OnDestroy.</summary>
    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>The place of an object in the hierarchy.</summary>
    public class Transform : Component
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent
        {
                get { return _parent; }
        }

        public int childCount
        {
                get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
                return _children[index];
        }

        /// <summary>Moves the transform under a new parent (null: the scene root), as its last
        /// child. Its local layout stays as it is.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
                if (!(_parent is null)) _parent._children.Remove(this);
                _parent = parent;
                if (!(parent is null)) parent._children.Add(this);
        }

        /// <summary>A direct child by name.</summary>
        public Transform Find(string n)
        {
                foreach (Transform child in _children) if (child.name == n) return child;
                return null;
        }

        public void SetAsLastSibling()
        {
                if (_parent is null) return;
                _parent._children.Remove(this);
                _parent._children.Add(this);
        }

        /// <summary>A screen point in this transform's own space, whose origin is its pivot.</summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
                Vector2 origin = Origin();
                return new Vector3(position.x - origin.x, position.y - origin.y, position.z);
        }

        /// <summary>Where this transform's own space starts on the screen.</summary>
        internal virtual Vector2 Origin()
        {
                return _parent is null ? Vector2.zero : _parent.Origin();
        }
    }

    /// <summary>A UI rectangle placed by anchors, pivot, size and position in its parent.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        /// <summary>The pivot's place from the anchors' reference point; on a root, on the screen.</summary>
        public Vector2 anchoredPosition;

        /// <summary>The rectangle in its own space, the pivot at (0, 0).</summary>
        public Rect rect
        {
                get
                {
                        Vector2 size = Size();
                        return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
                }
        }

        private Vector2 Size()
        {
                RectTransform p = parent as RectTransform;
                if (p is null) return sizeDelta;
                Vector2 outer = p.Size();
                return new Vector2(outer.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, outer.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
        }

        internal override Vector2 Origin()
        {
                RectTransform p = parent as RectTransform;
                if (p is null) return base.Origin() + anchoredPosition;
                Rect outer = p.rect;
                Vector2 reference = new Vector2(outer.x + outer.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                                                outer.y + outer.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
                return p.Origin() + reference + anchoredPosition;
        }

        /// <summary>The screen corners: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
                Vector2 o = Origin();
                Rect r = rect;
                corners[0] = new Vector3(o.x + r.xMin, o.y + r.yMin, 0f);
                corners[1] = new Vector3(o.x + r.xMin, o.y + r.yMax, 0f);
                corners[2] = new Vector3(o.x + r.xMax, o.y + r.yMax, 0f);
                corners[3] = new Vector3(o.x + r.xMax, o.y + r.yMin, 0f);
        }
    }
}
