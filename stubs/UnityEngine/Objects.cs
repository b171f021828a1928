// Stand-in for the Unity engine, written from how the game calls it; not Unity.
// Objects, components, the transform hierarchy and behaviours with their Invoke timers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal virtual bool IsGone => destroyed;

        /// <summary>Destroyed objects compare equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || a.IsGone, bGone = b is null || b.IsGone;
            if (aGone || bGone)
                return aGone && bGone;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other is null && IsGone;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Copies a GameObject with its children and components (their public fields), named "name(Clone)".</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = Engine.Clone(source);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>Destroys at the end of the frame, or t seconds later.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!(obj is null))
                Engine.ScheduleDestroy(obj, t);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool started;

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Register(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            Engine.ActiveChanged(this, value);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        /// <summary>
        /// No Awake or OnEnable is called here when the component is added, whereas Unity calls
        /// them at once on an active object.
        /// </summary>
        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found && !c.destroyed)
                    return found;
            return default;
        }

        public T GetComponentInParent<T>()
        {
            // Every object up the chain is searched whether active or not, while Unity's
            // GetComponentInParent without includeInactive passes over inactive objects.
            for (Transform t = transform; !(t is null); t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        /// <summary>The first active object with this name.</summary>
        public static GameObject Find(string name) => Engine.Find(name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool IsGone => destroyed || gameObject is null || gameObject.destroyed;

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform is null ? this : parentTransform.root;

        /// <summary>Re-parents and keeps the local values, so the child sits at its local offset from the new parent.</summary>
        public void SetParent(Transform newParent)
        {
            // Unity's one-argument SetParent and its parent setter keep the world position and
            // rework the local values. Here the local values stay, so the world position moves
            // with the new parent.
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private class PendingInvoke
        {
            public string method;
            public float due;
            public float repeatRate;
        }

        private readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal bool startCalled;

        public void Invoke(string methodName, float time) => invokes.Add(new PendingInvoke { method = methodName, due = Time.time + time, repeatRate = -1f });

        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add(new PendingInvoke { method = methodName, due = Time.time + time, repeatRate = repeatRate });

        public void CancelInvoke() => invokes.Clear();

        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);

        public bool IsInvoking(string methodName) => invokes.Exists(i => i.method == methodName);

        /// <summary>Calls each due invoke once; a repeating one is due again repeatRate later.</summary>
        internal void RunInvokes()
        {
            foreach (PendingInvoke pending in invokes.ToArray())
            {
                if (pending.due > Time.time + 1e-5f || !invokes.Contains(pending))
                    continue;
                if (pending.repeatRate < 0f)
                    invokes.Remove(pending);
                else
                    pending.due += Math.Max(pending.repeatRate, 1e-4f);
                Engine.Send(this, pending.method);
            }
        }
    }

    /// <summary>A UI rectangle's position holder (a separate component here, not a Transform).</summary>
    public class RectTransform : Component
    {
        public Vector2 anchoredPosition;
    }
}
