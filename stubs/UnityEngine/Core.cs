// Unity 엔진 대역(stand-in): Object, GameObject, Component, Transform, MonoBehaviour, ScriptableObject.
// 실제 엔진이 아니며, 게임 코드가 헤드리스로 돌아가도록 같은 규칙만 흉내 낸다.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        private readonly int id = nextId++;
        internal bool destroyed;
        internal float destroyAt = -1;

        public virtual string name { get; set; } = string.Empty;

        public override string ToString() => name + " (" + GetType().Name + ")";

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => o != null;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // The root of any object is moved, unlike Unity, which applies DontDestroyOnLoad only
            // to root objects and warns otherwise.
            go.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>
        /// The worldPositionStays argument is ignored: Engine.Clone always parents without keeping
        /// the world position, unlike Unity, where true keeps the original's world position.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Engine.Clone(original, parent, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent, position);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.AllComponents().OfType<T>().Where(c => (c as Component).gameObject.activeInHierarchy).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Engine.AllComponents().OfType<T>().FirstOrDefault(c => (c as Component).gameObject.activeInHierarchy);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        internal int sceneHandle;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            sceneHandle = SceneManager.CreationSceneHandle;
            // Every GameObject here gets a RectTransform as its first component, unlike Unity,
            // where only UI objects have one and others get a plain Transform.
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
            Engine.RegisterRoot(this);
            foreach (var type in types) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf => activeSelf_;

        public bool activeInHierarchy => !destroyed && activeSelf_ && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool before = activeInHierarchy;
            activeSelf_ = value;
            Engine.OnHierarchyActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, list);
        }

    }

    public class Component : Object
    {
        internal GameObject gameObject_;

        public GameObject gameObject { get => gameObject_; internal set => gameObject_ = value; }

        /// <summary>컴포넌트의 이름은 그 오브젝트의 이름이다.</summary>
        public override string name
        {
            get => gameObject_ is null ? base.name : gameObject_.name;
            set
            {
                if (gameObject_ is null) base.name = value;
                else gameObject_.name = value;
            }
        }

        public Transform transform => gameObject_.transform;

        public T GetComponent<T>() => gameObject_.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject_.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject_.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabled_ = true;

        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                Engine.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabled_ && gameObject != null && gameObject.activeInHierarchy;

        /// <summary>엔진 컴포넌트가 켜질 때(playOnAwake 등).</summary>
        internal virtual void OnEngineEnable() { }

        /// <summary>엔진 컴포넌트의 프레임마다의 일(소리, 애니메이션 시간).</summary>
        internal virtual void Tick(float deltaTime) { }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);

        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            Engine.CallMessage(so, "Awake");
            Engine.CallMessage(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            // World position is the parent's world position plus the local offset, unlike Unity,
            // which also applies the parents' rotation and scale. With a parent at (10, 0) scaled
            // by 2, local (1, 0) gives (11, 0) here but (12, 0) in Unity.
            get => parent_ is null ? localPosition : parent_.position + localPosition;
            set => localPosition = parent_ is null ? value : value - parent_.position;
        }

        public Quaternion rotation
        {
            // Rotation is the local rotation alone, unlike Unity, which combines it with the
            // parents' rotations.
            get => localRotation;
            set => localRotation = value;
        }

        public Vector3 eulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Transform parent
        {
            get => parent_;
            set => SetParent(value);
        }

        public Transform root => parent_ is null ? this : parent_.root;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent_ == newParent && !(newParent is null)) return;
            Vector3 world = position;
            bool before = gameObject.activeInHierarchy;
            if (parent_ is null) Engine.UnregisterRoot(gameObject);
            else parent_.children.Remove(this);
            parent_ = newParent;
            if (newParent is null)
            {
                Engine.RegisterRoot(gameObject);
                gameObject.sceneHandle = SceneManager.CreationSceneHandle;
            }
            else newParent.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.OnHierarchyActiveChanged(gameObject, before);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t is null) return null;
            }
            return t;
        }

        public void SetSiblingIndex(int index)
        {
            if (parent_ is null) return;
            parent_.children.Remove(this);
            parent_.children.Insert(Math.Clamp(index, 0, parent_.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void Rotate(Vector3 eulers) => localRotation = Quaternion.Euler(localRotation.eulerAngles + eulers);

        /// <summary>
        /// The Space argument is ignored and the euler angles are always added to the local
        /// rotation, unlike Unity, which rotates about world or local axes as asked.
        /// </summary>
        public void Rotate(Vector3 eulers, Space relativeTo) => Rotate(eulers);

        /// <summary>
        /// Only the position is subtracted, unlike Unity, which also undoes rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 position) => position - this.position;

        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        /// <summary>월드 좌표의 네 모서리: 왼쪽 아래부터 시계 방향.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Corners are the rect offset from the world position alone, unlike Unity, which also
            // applies the rotation and scale of the transform and its parents.
            Rect r = rect;
            Vector3 p = position;
            fourCornersArray[0] = p + new Vector3(r.xMin, r.yMin);
            fourCornersArray[1] = p + new Vector3(r.xMin, r.yMax);
            fourCornersArray[2] = p + new Vector3(r.xMax, r.yMax);
            fourCornersArray[3] = p + new Vector3(r.xMax, r.yMin);
        }
    }

    public enum Space
    {
        World,
        Self,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) => this.type = type;
    }
}
