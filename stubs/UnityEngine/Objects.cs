// Stand-in for the Unity engine (not Unity itself): objects, components, transforms, Instantiate
// and Destroy. A destroyed object equals null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        string objectName = "";

        public virtual string name {
            get => objectName;
            set => objectName = value;
        }

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : base.Equals(other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// Destruction takes effect at once and no OnDestroy is sent, whereas Unity destroys the
        /// object at the end of the frame and calls OnDestroy on its scripts.
        /// </summary>
        public static void Destroy(Object o) {
            if (o is GameObject go) {
                go.transform.SetParent(null, false);
                go.DestroyTree();
            }
            else if (o is Component c) {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Clone(original, parent, true, position, rotation);

        /// <summary>
        /// Copies the whole hierarchy. References into the original point into the copy, other
        /// objects are shared, and lists, arrays and serializable classes are copied.
        /// </summary>
        static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object {
            var root = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<object, object>();
            var copy = root.CopyTree(map);
            copy.name = root.name + "(Clone)";
            foreach (var pair in map) {
                if (pair.Key is Component from && !(from is Transform)) {
                    CopyFields(from, pair.Value, map, from.GetType());
                }
            }
            copy.transform.SetParent(parent, false);
            if (placed) {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            // Only Awake reaches the copy's scripts; Unity also sends OnEnable to the enabled
            // scripts of an active instance.
            if (copy.inScene) {
                Engine.AwakeTree(copy);
            }
            return (T) map[original];
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, Type type) {
            for (; type != typeof(Component) && type != typeof(object); type = type.BaseType) {
                var engineType = type.Assembly == typeof(Object).Assembly;
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var field in type.GetFields(flags)) {
                    if (field.IsNotSerialized || field.IsInitOnly) continue;
                    // Scripts keep only what Unity's serializer keeps: public and [SerializeField] fields.
                    if (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map) {
            switch (value) {
                case null:
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var arrayCopy = (Array) array.Clone();
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList) Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsValueType || !type.IsSerializable) return value;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map, type);
            return copy;
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        /// <summary>Host API: a prefab is a template outside the running scene.</summary>
        public bool isPrefab;
        public string tag = "Untagged";

        public GameObject(string name = "GameObject", params Type[] componentTypes) {
            this.name = name;
            transform = AddComponent<Transform>();
            foreach (var type in componentTypes) AddComponent(type);
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !isPrefab && (!transform.parent || transform.parent.gameObject.inScene);

        /// <summary>
        /// No OnEnable or OnDisable is sent and the change is printed, whereas Unity sends those
        /// messages and prints nothing.
        /// </summary>
        public void SetActive(bool value) {
            if (active == value) return;
            active = value;
            Engine.Print(this, value ? "shown" : "hidden");
        }

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            var component = (Component) Activator.CreateInstance(type, true);
            component.gameObject = this;
            // Unity's serializer never leaves a serialized string null.
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (field.FieldType == typeof(string) && field.GetValue(component) == null &&
                    (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null)) {
                    field.SetValue(component, "");
                }
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Inactive children are searched too, where Unity's GetComponentInChildren skips inactive
        /// objects by default.
        /// </summary>
        public T GetComponentInChildren<T>() {
            var found = GetComponent<T>();
            foreach (var child in transform.children) {
                if (found != null) break;
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public bool CompareTag(string other) => tag == other;

        internal GameObject CopyTree(Dictionary<object, object> map) {
            var copy = new GameObject(name) { active = active, tag = tag };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            foreach (var component in components.Where(c => !(c is Transform))) {
                map[component] = copy.AddComponent(component.GetType());
            }
            foreach (var child in transform.children) {
                child.gameObject.CopyTree(map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        internal void DestroyTree() {
            destroyed = true;
            Engine.objects.Remove(this);
            foreach (var component in components) component.destroyed = true;
            foreach (var child in transform.children) child.gameObject.DestroyTree();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public override string name {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string other) => gameObject.CompareTag(other);

        /// <summary>The engine's own work each frame (agents walk, sounds end).</summary>
        internal virtual void EngineUpdate() { }

        /// <summary>State for the host's `show`.</summary>
        internal virtual string Describe() => "";
    }

    public class Behaviour : Component {
        /// <summary>
        /// A plain field here, so setting it sends no OnEnable or OnDisable, as Unity's enabled
        /// property does.
        /// </summary>
        public bool enabled = true;

        internal override string Describe() => enabled ? "enabled" : "disabled";
    }

    public class MonoBehaviour : Behaviour {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        internal override string Describe() => string.Join(" ", GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
            .Where(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType == typeof(string))
            .Select(f => f.Name + "=" + f.GetValue(this)));
    }

    public class Transform : Component {
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays) {
            var (oldPosition, oldRotation) = (position, rotation);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) {
                position = oldPosition;
                rotation = oldRotation;
            }
        }

        public Vector3 position {
            get => parent ? parent.TransformPoint(localPosition) : localPosition;
            set => localPosition = parent ? parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 forward {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point) => rotation * point + position;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);

        /// <summary>Both forms turn in local space, as Unity's Space.Self.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation *= Quaternion.AngleAxis(angle, axis);
        public void Rotate(Vector3 eulers) => localRotation *= Quaternion.Euler(eulers);

        public void LookAt(Transform target, Vector3 worldUp) =>
            rotation = Quaternion.LookRotation(target.position - position, worldUp);

        internal override string Describe() => "position " + position + " rotation " + rotation;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.Serialization {
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.SceneManagement {
    /// <summary>Named by a using in GameController; nothing calls it. The example builds the scene.</summary>
    public static class SceneManager { }
}
