// Stand-in for UnityEngine's object model: Object with Unity's null test for destroyed objects,
// GameObject, Component, Behaviour, MonoBehaviour, Transform and RectTransform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;

        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object obj) { return obj != null; }

        public override bool Equals(object other) { return other is Object obj ? this == obj : other == null && this == null; }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj) { Engine.PendingDestroy.Add(obj); }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? ((Component)target).gameObject;
            Transform root = gameObject.transform;
            while (root.parent != null)
            {
                root = root.parent;
            }
            root.gameObject._keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.Live<T>().FirstOrDefault();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            // Only a GameObject can be passed; for a component the cast throws
            // InvalidCastException. Unity accepts a component, clones its GameObject and returns
            // the matching component.
            return (T)(Object)Engine.Clone((GameObject)(Object)original, null);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _isAsset;
        internal bool _keep;
        private bool _activeSelf = true;

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            _isAsset = isAsset;
            transform = new Transform();
            transform.gameObject = this;
            _components.Add(transform);
            if (!isAsset)
            {
                Engine.Objects.Add(this);
            }
        }

        public Transform transform { get; internal set; }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            if (!_isAsset && activeInHierarchy)
            {
                Engine.Awake(component);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public T GetComponent<T>() { return _components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponents<T>() { return _components.OfType<T>().ToArray(); }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (_isAsset || wasActive == activeInHierarchy)
            {
                return;
            }
            foreach (GameObject each in Tree(true))
            {
                foreach (Component component in each._components.ToArray())
                {
                    // An already awoken component gets nothing when reactivated. Unity sends
                    // OnEnable here.
                    if (value && !component._awoken && each.activeInHierarchy)
                    {
                        Engine.Awake(component);
                    }
                    else if (!value && component._awoken)
                    {
                        Engine.Send(component, "OnDisable");
                    }
                }
            }
        }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        // Replaces the default Transform, as adding a RectTransform does in Unity.
        internal void ReplaceTransform(Transform replacement)
        {
            replacement.gameObject = this;
            _components[0] = replacement;
            transform = replacement;
        }

        // This object and its descendants; with activeOnly, not below an inactive child.
        internal List<GameObject> Tree(bool activeOnly = false)
        {
            List<GameObject> tree = new List<GameObject> { this };
            foreach (Transform child in transform._children)
            {
                if (!activeOnly || child.gameObject._activeSelf)
                    tree.AddRange(child.gameObject.Tree(activeOnly));
            }
            return tree;
        }
    }

    public class Component : Object
    {
        internal bool _awoken;

        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }

        internal virtual Component Clone()
        {
            // Fields are copied shallowly, so references to objects in the original's hierarchy,
            // and arrays, stay shared with the original. Unity's Instantiate copies serialized
            // arrays and points references inside the cloned hierarchy at the clones.
            Component copy = (Component)MemberwiseClone();
            copy._awoken = false;
            Engine.SeparateFields(copy);
            return copy;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only changes the flag. Unity sends OnEnable or OnDisable when it changes
        /// on an active object.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public enum Space { World, Self }

    /// <summary>
    /// Position and rotation, local and through the parents; no scale.
    /// </summary>
    public class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent { get { return _parent; } }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition; }
            set { localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 localEulerAngles { set { localRotation = Quaternion.Euler(value.x, value.y, value.z); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformVector(Vector3 vector) { return rotation * vector; }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Quaternion turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self)
                localRotation = localRotation * turn;
            else
                rotation = turn * rotation;
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Vector3 move = new Vector3(x, y, z);
            position += relativeTo == Space.World ? move : rotation * move;
        }

        /// <summary>
        /// Walks a/b/c through direct children, inactive ones included.
        /// </summary>
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found._children.FirstOrDefault(c => c.gameObject.name == part);
                if (found == null)
                    return null;
            }
            return found;
        }

        /// <summary>
        /// The local position and rotation are kept, so the world pose moves with the new parent.
        /// Unity's public SetParent keeps the world pose by default.
        /// </summary>
        internal void SetParent(Transform newParent)
        {
            if (_parent != null)
                _parent._children.Remove(this);
            _parent = newParent;
            if (newParent != null)
                newParent._children.Add(this);
        }

        internal override Component Clone()
        {
            Transform copy = (Transform)base.Clone();
            copy._parent = null;
            copy._children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 anchoredPosition { get; set; }
    }
}
