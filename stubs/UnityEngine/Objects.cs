// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool _dead;
        string _name = "";
        internal string name { get => NameGet(); set => NameSet(value); }
        internal virtual string NameGet() => _name;
        internal virtual void NameSet(string v) => _name = v;

        static bool Dead(Object o) => o is null || o._dead;
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u ? this == u : o is null && _dead;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Runtime.Destroy(obj, 0);
        public static void Destroy(Object obj, float t) => Runtime.Destroy(obj, t);
        public static T Instantiate<T>(T original) where T : Object => Runtime.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Runtime.Instantiate(original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Runtime.Instantiate(original, parent);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _comps = new List<Component>();
        internal bool _active = true;

        internal GameObject(string name, Transform parent = null, bool active = true)
        {
            this.name = name;
            _active = active;
            // Every object gets a RectTransform here, whereas Unity's new GameObject gets a plain
            // Transform.
            var t = new RectTransform { _go = this };
            _comps.Add(t);
            if (parent != null) t.SetParent(parent);
            else Runtime.roots.Add(this);
        }

        public Transform transform => (Transform)_comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        internal bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) Runtime.ActivationChanged(this, !was);
        }

        public T GetComponent<T>()
        {
            foreach (var c in _comps) if (c is T t) return t;
            // A missing concrete component is created and added here, whereas Unity's GetComponent
            // returns null.
            if (typeof(T).IsAbstract || !typeof(Component).IsAssignableFrom(typeof(T))) return default;
            return (T)(object)Runtime.AddComponent(this, typeof(T));
        }

        internal Component Find(Type type) { foreach (var c in _comps) if (type.IsInstanceOfType(c)) return c; return null; }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!g.activeInHierarchy) return;
                foreach (var c in g._comps) if (c is T t) list.Add(t);
                foreach (var child in g.transform._children) Walk(child.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        public T GetComponent<T>() => _go.GetComponent<T>();
        internal override string NameGet() => _go?.name;
        internal override void NameSet(string v) => _go.name = v;
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour m && _go.activeInHierarchy && m._awoken) Runtime.Send(m, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started;
        public void StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition, localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation;

        internal Transform parent => _parent;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Vector3 position
        {
            // The parent's rotation and scale are ignored, so the world position is the plain sum
            // of offsets. Unity applies the parent's full transform.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }
        public Quaternion rotation
        {
            // Euler angles are added axis by axis here, whereas Unity multiplies quaternions, so
            // results differ once rotations combine on more than one axis.
            get => _parent == null ? localRotation : Quaternion.Euler(localRotation.euler.x + _parent.rotation.euler.x, localRotation.euler.y + _parent.rotation.euler.y, localRotation.euler.z + _parent.rotation.euler.z);
            set { var p = _parent == null ? default : _parent.rotation.euler; localRotation = Quaternion.Euler(value.euler.x - p.x, value.euler.y - p.y, value.euler.z - p.z); }
        }
        public void Rotate(Vector3 eulers) => localRotation = Quaternion.Euler(localRotation.euler.x + eulers.x, localRotation.euler.y + eulers.y, localRotation.euler.z + eulers.z);

        public void SetParent(Transform newParent)
        {
            bool was = _go.activeInHierarchy;
            if (_parent != null) _parent._children.Remove(this); else Runtime.roots.Remove(_go);
            _parent = newParent;
            if (newParent != null) newParent._children.Add(this); else Runtime.roots.Add(_go);
            if (was != _go.activeInHierarchy) Runtime.ActivationChanged(_go, !was);
        }

        public void SetSiblingIndex(int index)
        {
            var list = _parent != null ? _parent._children : null;
            // A root object keeps its place here, while Unity's SetSiblingIndex also reorders root
            // objects in the scene.
            if (list == null) return;
            list.Remove(this);
            list.Insert(Math.Clamp(index, 0, list.Count), this);
        }

        // A missing child is added, named by the path: the prefab would have held it.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t._children) if (c.name == part) { next = c; break; }
                // Unity's Transform.Find returns null for a missing path instead.
                t = next ?? new GameObject(part, t).transform;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
    }
}
