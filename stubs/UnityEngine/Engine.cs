// Unity 엔진 대역(stand-in)의 실행부: 플레이어 루프, 메시지, 코루틴, Invoke, 메인 스레드 동기화 컨텍스트,
// 모의 시간, Instantiate, 직렬화 필드 채우기, 입력 장치(표준 입력의 한 줄 명령)와 `screen`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        private static readonly HashSet<Component> awoken = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly HashSet<Component> enabledState = new HashSet<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<Type, ScriptableObject> sharedAssets = new Dictionary<Type, ScriptableObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        private static int building;
        private static MainThreadContext context;

        internal static bool quitRequested;

        /// <summary>루프가 돌고 있는 스레드.</summary>
        internal static Thread mainThread;

        // === 공유 에셋 ===

        /// <summary>ScriptableObject 형의 직렬화 필드가 받을 하나의 공유 에셋을 등록한다.</summary>
        public static void SetSharedAsset(ScriptableObject asset) => sharedAssets[asset.GetType()] = asset;

        public static T GetSharedAsset<T>() where T : ScriptableObject => (T)GetSharedAsset(typeof(T));

        private static ScriptableObject GetSharedAsset(Type type)
        {
            if (!sharedAssets.TryGetValue(type, out var asset) || asset == null)
            {
                asset = ScriptableObject.CreateInstance(type);
                sharedAssets[type] = asset;
            }
            return asset;
        }

        // === 객체 ===

        internal static void RegisterRoot(GameObject go) => roots.Add(go);

        internal static void UnregisterRoot(GameObject go) => roots.Remove(go);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var root in roots.ToArray())
                foreach (var go in Walk(root)) yield return go;
        }

        private static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToArray())
                foreach (var g in Walk(child.gameObject)) yield return g;
        }

        internal static IEnumerable<Component> AllComponents() => components.Where(c => !c.destroyed);

        internal static void OnComponentAdded(Component c)
        {
            components.Add(c);
            foreach (var req in c.GetType().GetCustomAttributes<RequireComponent>(true))
                if (c.gameObject.GetComponent(req.type) == null) c.gameObject.AddComponent(req.type);
            if (!IsEngineType(c.GetType())) FillSerializedFields(c);
            Refresh(c);
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        /// <summary>아직 null 인 엔진 형의 직렬화 필드에 새 자식 객체를, ScriptableObject 필드에 공유 에셋을 채운다.</summary>
        private static void FillSerializedFields(Component c)
        {
            int before = components.Count;
            building++;
            try
            {
                foreach (var field in SerializedFields(c.GetType()))
                {
                    object current = field.GetValue(c);
                    if (current is Object existing && existing != null) continue;
                    Type ft = field.FieldType;
                    if (current == null && !typeof(Object).IsAssignableFrom(ft))
                    {
                        // Unity 의 직렬화처럼 배열, 리스트, 문자열, 이벤트, 직렬화 클래스는 null 이 아니다.
                        if (ft.IsArray) field.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                        else if (ft == typeof(string)) field.SetValue(c, string.Empty);
                        else if (ft.IsClass && !ft.IsAbstract && (ft.IsDefined(typeof(SerializableAttribute)) || typeof(UnityEventBase).IsAssignableFrom(ft) || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                            && ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft))
                            field.SetValue(c, Activator.CreateInstance(ft));
                        continue;
                    }
                    if (!IsEngineType(ft) && !typeof(ScriptableObject).IsAssignableFrom(ft)) continue;
                    if (typeof(ScriptableObject).IsAssignableFrom(ft))
                    {
                        // Every field of a given concrete ScriptableObject type receives the same
                        // shared asset, created on first need. In Unity such a field stays null
                        // unless it is assigned.
                        if (!ft.IsAbstract) field.SetValue(c, GetSharedAsset(ft));
                        continue;
                    }
                    if (!typeof(Component).IsAssignableFrom(ft) && ft != typeof(GameObject)) continue;
                    // An empty field of an engine component type, GameObject or Transform gets a
                    // new child object named after the field, unlike Unity, where an unassigned
                    // object reference stays null.
                    var child = new GameObject(field.Name);
                    child.transform.SetParent(c.transform, false);
                    if (ft == typeof(GameObject)) field.SetValue(c, child);
                    else if (ft == typeof(Transform) || ft == typeof(RectTransform)) field.SetValue(c, child.transform);
                    else
                    {
                        Type concrete = ft == typeof(TMPro.TMP_Text) ? typeof(TMPro.TextMeshProUGUI) : ft;
                        if (concrete.IsAbstract) continue;
                        field.SetValue(c, child.AddComponent(concrete));
                    }
                }
            }
            finally
            {
                building--;
            }
            if (building == 0)
                foreach (var added in components.Skip(before).ToArray()) Refresh(added);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsPublic ? f.IsDefined(typeof(NonSerializedAttribute)) : !f.IsDefined(typeof(SerializeField))) continue;
                    yield return f;
                }
            }
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool before)
        {
            if (before == go.activeInHierarchy) return;
            foreach (var g in Walk(go).ToArray())
                foreach (var c in g.components.ToArray()) Refresh(c);
        }

        internal static void OnEnabledChanged(Behaviour b) => Refresh(b);

        /// <summary>오브젝트의 활성 상태에 맞춰 Awake, OnEnable, OnDisable 를 보낸다.</summary>
        private static void Refresh(Component c)
        {
            if (building > 0 || c.destroyed || c.gameObject is null) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && awoken.Add(c))
            {
                CallMessage(c, "Awake");
                if (c.destroyed) return;
                active = c.gameObject.activeInHierarchy;
            }
            bool want = active && (!(c is Behaviour b) || b.enabled);
            if (want && enabledState.Add(c))
            {
                if (c is Behaviour be) be.OnEngineEnable();
                CallMessage(c, "OnEnable");
            }
            else if (!want && enabledState.Remove(c))
            {
                CallMessage(c, "OnDisable");
            }
            if (!active) coroutines.RemoveAll(co => co.owner == c);
        }

        /// <summary>여러 오브젝트를 만든 뒤 한꺼번에 깨우기 위해, 그 동안 메시지를 미룬다.</summary>
        public static void Build(Action build)
        {
            int before = components.Count;
            building++;
            try
            {
                build();
            }
            finally
            {
                building--;
            }
            if (building == 0)
                foreach (var c in components.Skip(before).ToArray()) Refresh(c);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0) obj.destroyAt = Time.time + t;
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in Walk(go).Reverse().ToArray())
                    foreach (var c in g.components.ToArray()) DestroyComponent(c);
                foreach (var g in Walk(go).ToArray()) g.destroyed = true;
                if (go.transform.parent_ is null) roots.Remove(go);
                else go.transform.parent_.children.Remove(go.transform);
            }
            else if (obj is Component comp)
            {
                // Destroying a Transform destroys its whole GameObject, unlike Unity, which
                // refuses to destroy a Transform component and logs an error.
                if (comp is Transform) DestroyNow(comp.gameObject);
                else
                {
                    DestroyComponent(comp);
                    comp.gameObject.components.Remove(comp);
                }
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (enabledState.Remove(c)) CallMessage(c, "OnDisable");
            if (awoken.Remove(c)) CallMessage(c, "OnDestroy");
            c.destroyed = true;
            started.Remove(c);
            components.Remove(c);
            coroutines.RemoveAll(co => co.owner == c);
            invokes.RemoveAll(i => i.owner == c);
        }

        // === Instantiate: 오브젝트 트리의 깊은 복사 ===

        internal static Object Clone(Object original, Transform parent, Vector3? position)
        {
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)CopyObject(so, new Dictionary<object, object>());
                copy.destroyed = false;
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            building++;
            try
            {
                clone = CloneTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component oc) CopyFields(oc, (Component)pair.Value, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                clone.activeSelf_ = source.activeSelf_;
            }
            finally
            {
                building--;
            }
            if (building == 0)
                foreach (var c in Walk(clone).SelectMany(g => g.components).ToArray()) Refresh(c);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            go.activeSelf_ = source.activeSelf_;
            var t = (RectTransform)go.transform;
            var st = (RectTransform)source.transform;
            t.localPosition = st.localPosition;
            t.localScale = st.localScale;
            t.localRotation = st.localRotation;
            t.sizeDelta = st.sizeDelta;
            t.pivot = st.pivot;
            map[st] = t;
            foreach (var c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                copy.name = c.name;
                go.components.Add(copy);
                components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children.ToArray())
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Transform) && (f.Name == "parent_" || f.Name == "children")) continue;
                    // 게임의 형은 Unity 처럼 직렬화되는 필드만 복사한다.
                    if (!engine && (f.IsPublic ? f.IsDefined(typeof(NonSerializedAttribute)) : !f.IsDefined(typeof(SerializeField)))) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value is null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate || t.IsValueType && !HasReferences(t)) return value;
            if (map.TryGetValue(value, out var done)) return done;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // 엔진 컴포넌트가 속에 쥔 것(Animation 의 클립 상태 등)도 복사마다 제 것을 가진다.
            if (value is IDictionary dictionary && t.IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry entry in dictionary) copy[CopyValue(entry.Key, map)] = CopyValue(entry.Value, map);
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute)) || value is UnityEventBase || IsEngineType(t))
                return CopyObject(value, map);
            return value;
        }

        private static bool HasReferences(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != t);

        private static object CopyObject(object value, Dictionary<object, object> map)
        {
            Type type = value.GetType();
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }

        // === 메시지 ===

        internal static MethodInfo FindMessage(Type type, string name, bool withArgument)
        {
            if (messageCache.TryGetValue((type, withArgument ? name + "(arg)" : name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsAbstract && !x.IsGenericMethod && (x.GetParameters().Length == 0 || withArgument && x.GetParameters().Length == 1))
                    .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            messageCache[(type, withArgument ? name + "(arg)" : name)] = m;
            return m;
        }

        /// <summary>이름으로 메시지를 보낸다. 인자가 있으면 인자 하나짜리를 먼저 찾는다.</summary>
        internal static object CallMessage(object target, string name, object arg = null, bool withArgument = false)
        {
            var m = FindMessage(target.GetType(), name, withArgument || arg != null);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                object result = m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void SendMessage(GameObject go, string name, object arg)
        {
            foreach (var c in go.components.OfType<MonoBehaviour>().ToArray())
                if (!c.destroyed) CallMessage(c, name, arg, true);
        }

        // === 코루틴과 Invoke ===

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (var co in coroutines.Where(c => c.owner == owner && (routine == null || c == routine || c.stack.Contains(routine))).ToArray())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        private static void Step(Coroutine co)
        {
            co.Clear();
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done) continue;
                        co.waitCoroutine = other;
                        return;
                    case WaitForSeconds w:
                        co.waitTime = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.waitEndOfFrame = true;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) co.waitFrame = Time.frameCount;
                        else co.waitOperation = op;
                        return;
                    default:
                        co.waitFrame = Time.frameCount;
                        return;
                }
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed) continue;
                bool ready = endOfFrame
                    ? co.waitEndOfFrame
                    : !co.waitEndOfFrame && (co.waitCoroutine != null ? co.waitCoroutine.done
                        : co.waitOperation != null ? co.waitOperation.isDone
                        : co.waitTime >= 0 ? Time.time >= co.waitTime - 1e-4f
                        : Time.frameCount > co.waitFrame);
                if (ready) Step(co);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.time + time));

        // === 플레이어 루프 ===

        private static void EnsureContext()
        {
            if (context == null || mainThread != Thread.CurrentThread)
            {
                mainThread = Thread.CurrentThread;
                context = new MainThreadContext();
            }
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>한 프레임(1/60초)을 돌린다.</summary>
        public static void Frame()
        {
            EnsureContext();
            Time.frameCount++;
            // Every frame advances time by exactly 1/60 second, unlike Unity, where deltaTime
            // follows real frame time. So 60 frames make one second of Time.time, and "wait 0.5"
            // runs round(0.5 / (1/60)) = 30 frames.
            Time.deltaTime = FrameTime;
            Time.time += Time.deltaTime;
            Input.BeginFrame();

            context.RunPending();

            foreach (var c in components.ToArray())
            {
                if (c.destroyed || !enabledState.Contains(c) || !(c is MonoBehaviour) || !started.Add(c)) continue;
                CallMessage(c, "Start");
                // OnApplicationFocus(true) is sent once, on frame 1, and only to scripts that
                // start in that frame. Unity sends it whenever the application's focus changes.
                if (Time.frameCount == 1) CallMessage(c, "OnApplicationFocus", true);
            }
            foreach (var c in components.ToArray())
            {
                if (c.destroyed || !enabledState.Contains(c)) continue;
                if (c is MonoBehaviour)
                {
                    if (started.Contains(c)) CallMessage(c, "Update");
                }
                else if (c is Behaviour b) b.Tick(Time.deltaTime);
            }
            ResumeCoroutines(false);
            foreach (var inv in invokes.Where(i => Time.time >= i.time - 1e-4f).ToArray())
            {
                invokes.Remove(inv);
                if (!inv.owner.destroyed) CallMessage(inv.owner, inv.method);
            }
            foreach (var c in components.ToArray())
                if (!c.destroyed && c is MonoBehaviour && enabledState.Contains(c) && started.Contains(c)) CallMessage(c, "LateUpdate");
            ResumeCoroutines(true);

            foreach (var obj in destroyQueue.ToArray())
            {
                if (obj.destroyAt >= 0 && Time.time < obj.destroyAt) continue;
                destroyQueue.Remove(obj);
                DestroyNow(obj);
            }
            SceneManager.undrawn.Clear();
            SceneManager.ProcessRequests();
            PlayerPrefs.Flush();
        }

        /// <summary>
        /// 입력 장치: 한 줄에 명령 하나(wait S, 키 이름, hold KEY S, click NAME, rclick NAME, drag FROM TO, type NAME TEXT, screen, until TEXT, quit)를 읽으며
        /// Application.Quit() 또는 입력의 끝까지 플레이어 루프를 돌린다.
        /// </summary>
        public static void Run(TextReader input)
        {
            EnsureContext();
            quitRequested = false;
            int pending = 0;
            while (!quitRequested)
            {
                while (pending == 0 && !quitRequested)
                {
                    string line = input.ReadLine();
                    if (line == null)
                    {
                        quitRequested = true;
                        break;
                    }
                    pending = Execute(line.Trim());
                }
                if (quitRequested) break;
                Frame();
                pending--;
            }
            foreach (var c in components.ToArray())
                if (!c.destroyed && c is MonoBehaviour) CallMessage(c, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>한 줄 명령을 실행하고, 그 명령이 돌릴 프레임 수를 돌려준다.</summary>
        public static int Execute(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) return 0;
            string[] parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            switch (parts[0])
            {
                case "wait":
                    return Math.Max(1, (int)Math.Round(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) / FrameTime));
                case "screen":
                    PrintScreen(Console.Out);
                    return 0;
                case "quit":
                    quitRequested = true;
                    return 0;
                case "until":
                    Until(arg);
                    return 0;
                case "hold":
                    string[] h = arg.Split(' ');
                    Input.Press(ParseKey(h[0]), float.Parse(h[1], System.Globalization.CultureInfo.InvariantCulture));
                    return 0;
                case "click":
                case "rclick":
                    Click(arg, parts[0] == "click" ? 0 : 1);
                    return 1;
                case "drag":
                    Drag(arg);
                    return 0;
                case "type":
                    TypeInto(arg);
                    return 1;
                case "wheel":
                    Input.scroll = float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture);
                    return 1;
                default:
                    Input.Press(ParseKey(parts[0]), 0);
                    return 1;
            }
        }

        /// <summary>화면에 그 글이 보일 때까지(최대 60초) 게임을 돌린다: 보고 나서 누르는 플레이어.</summary>
        private static void Until(string text)
        {
            for (int i = 0; !quitRequested; i++)
            {
                var screen = new StringWriter();
                PrintScreen(screen);
                if (screen.ToString().Contains(text)) return;
                if (i >= 3600)
                {
                    Console.WriteLine("not seen: " + text);
                    return;
                }
                Frame();
            }
        }

        private static KeyCode ParseKey(string name)
        {
            if (Enum.TryParse(name, true, out KeyCode key)) return key;
            Console.WriteLine("unknown key: " + name);
            return KeyCode.None;
        }

        /// <summary>그 이름의 활성 오브젝트를 누른다: 포인터 핸들러와 Input 의 마우스 버튼.</summary>
        private static void Click(string name, int button)
        {
            var target = Point(name, out var position);
            if (target == null) return;
            Input.mousePosition = position;
            Input.PressMouse(button);
            var data = new PointerEventData(EventSystem.current)
            {
                button = (PointerEventData.InputButton)button,
                position = position,
                pointerPress = Handler<IPointerDownHandler>(target) ?? Handler<IPointerClickHandler>(target),
            };
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target };
            ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            ExecuteHierarchy<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }

        /// <summary>
        /// 포인터가 갈 오브젝트와 자리. `X@Y` 는 X 의 가로 자리와 Y 의 높이이고, 누르는 것은 Y 다. Y 는 `A/B`(A 안의 B)일 수 있고,
        /// A 가 여럿이면 X 의 높이와 같거나 위인 것 가운데 가장 낮은 것, `A#2` 는 그다음 것이다.
        /// </summary>
        private static GameObject Point(string name, out Vector3 position)
        {
            int at = name.IndexOf('@');
            var column = Active(at < 0 ? name : name.Substring(0, at)).LastOrDefault();
            var target = column;
            if (at >= 0 && column != null)
            {
                string[] path = name.Substring(at + 1).Split('/');
                string[] first = path[0].Split('#');
                target = Active(first[0]).Where(g => g.transform.position.y >= column.transform.position.y).OrderBy(g => g.transform.position.y)
                    .ElementAtOrDefault(first.Length > 1 ? int.Parse(first[1]) - 1 : 0);
                foreach (var part in path.Skip(1))
                    target = target?.transform.children.Select(c => c.gameObject).FirstOrDefault(g => g.activeInHierarchy && g.name == part);
            }
            position = target == null ? default : new Vector3(column.transform.position.x, target.transform.position.y);
            if (target == null) Console.WriteLine("no active object: " + name);
            return target;
        }

        private static IEnumerable<GameObject> Active(string name) => AllGameObjects().Where(g => g.activeInHierarchy && g.name == name);

        /// <summary>FROM 에서 왼쪽 단추를 누른 채 몇 프레임에 걸쳐 TO 로 옮기고 뗀다. 누른 오브젝트가 끌기를 받는다.</summary>
        private static void Drag(string arg)
        {
            const int moves = 4;
            string[] ends = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var target = Point(ends[0], out var from);
            Vector3 to = default;
            if (target == null || ends.Length < 2 || Point(ends[1], out to) == null) return;
            Input.mousePosition = from;
            Input.PressMouse(0, moves + 1);
            var data = new PointerEventData(EventSystem.current) { position = from, pointerPress = target };
            ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Frame();
            for (int i = 1; i <= moves; i++)
            {
                Input.mousePosition = i == moves ? to : from + (to - from) * ((float)i / moves);
                data.position = Input.mousePosition;
                ExecuteHierarchy<IDragHandler>(target, h => h.OnDrag(data));
                Frame();
            }
            ExecuteHierarchy<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Frame();
        }

        /// <summary>입력 칸에 글을 치고 Enter 를 누른다(onSubmit, onEndEdit). 드롭다운이면 그 글의 항목을 고른다.</summary>
        private static void TypeInto(string arg)
        {
            string[] parts = arg.Split(' ', 2);
            string text = parts.Length > 1 ? parts[1] : string.Empty;
            var field = AllComponents().LastOrDefault(c => c.gameObject.name == parts[0] && c.gameObject.activeInHierarchy
                && (c is TMPro.TMP_InputField || c is UI.InputField || c is UI.DropdownBase));
            switch (field)
            {
                case TMPro.TMP_InputField tmp:
                    tmp.text = text;
                    tmp.onSubmit.Invoke(text);
                    tmp.onEndEdit.Invoke(text);
                    break;
                case UI.InputField input:
                    input.text = text;
                    input.onEndEdit.Invoke(text);
                    break;
                case UI.DropdownBase drop when drop.options.Any(o => o.text == text):
                    drop.value = drop.options.FindIndex(o => o.text == text);
                    break;
                default:
                    Console.WriteLine("cannot type into " + parts[0] + ": " + text);
                    break;
            }
        }

        private static void ExecuteHierarchy<T>(GameObject go, Action<T> action)
        {
            var handler = Handler<T>(go);
            if (handler == null) return;
            foreach (var h in Handlers<T>(handler))
            {
                try
                {
                    action(h);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Unity 의 ExecuteEvents.GetEventHandler 처럼: go 부터 위로, 그 이벤트를 받는 첫 오브젝트.</summary>
        private static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }

        private static T[] Handlers<T>(GameObject go) => go.components.OfType<T>().Where(h => h is Behaviour b ? b.isActiveAndEnabled : true).ToArray();

        /// <summary>활성인 텍스트 컴포넌트의 글과 그림을 한 줄씩 `경로: 글` 로 적는다.</summary>
        private static void PrintScreen(TextWriter writer)
        {
            foreach (var go in AllGameObjects())
            {
                if (!go.activeInHierarchy || SceneManager.undrawn.Contains(go.transform.root.gameObject.sceneHandle)) continue;
                foreach (var c in go.components)
                {
                    string text = c is UI.Text t && t.enabled ? t.text
                        : c is TMPro.TMP_Text tmp && tmp.enabled ? tmp.text
                        : c is TMPro.TMP_InputField field ? field.text
                        : c is UI.InputField input ? input.text
                        : c is UI.Image image && image.enabled ? ImageText(image) : null;
                    if (string.IsNullOrEmpty(text)) continue;
                    writer.WriteLine(PathOf(go) + ": " + text.Replace("\r", string.Empty).Replace("\n", "\\n"));
                }
            }
        }

        /// <summary>그림은 스프라이트의 이름으로, 채우는 그림(게이지)은 채운 만큼으로 읽는다.</summary>
        private static string ImageText(UI.Image image)
        {
            string sprite = image.sprite == null ? null : "[" + image.sprite.name + "]";
            if (image.type != UI.Image.Type.Filled) return sprite;
            int percent = (int)Math.Round(image.fillAmount * 100);
            return percent <= 0 ? null : (sprite == null ? string.Empty : sprite + " ") + percent + "%";
        }

        private static string PathOf(GameObject go) => go.transform.parent is null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        /// <summary>모든 상태를 비운다(같은 프로세스에서 게임을 다시 시작할 때).</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToArray()) DestroyNow(root);
            roots.Clear();
            components.Clear();
            awoken.Clear();
            started.Clear();
            enabledState.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            sharedAssets.Clear();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            quitRequested = false;
        }

        /// <summary>
        /// 메인 스레드의 동기화 컨텍스트: await 의 이어지는 일을 루프에서 돌린다.
        /// async void 작업이 남아 있는 동안은 그 일이 올 때까지 기다려, 모의 시간이 실제 작업을 앞지르지 않게 한다.
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            private int operations;

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue((d, state));
                    Monitor.PulseAll(queue);
                }
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread) d(state);
                else
                {
                    using var done = new ManualResetEventSlim();
                    Post(_ => { d(state); done.Set(); }, null);
                    done.Wait();
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref operations);

            public override void OperationCompleted() => Interlocked.Decrement(ref operations);

            public void RunPending()
            {
                int count;
                lock (queue)
                {
                    // When no work is queued but async operations are still running, the frame
                    // blocks for up to 10 seconds waiting for a post. Unity's main-thread context
                    // does not hold a frame back this way.
                    if (queue.Count == 0 && Volatile.Read(ref operations) > 0) Monitor.Wait(queue, 10000);
                    count = queue.Count;
                }
                for (int i = 0; i < count; i++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (queue) item = queue.Dequeue();
                    try
                    {
                        item.d(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int waitFrame = int.MaxValue;
        internal float waitTime = -1;
        internal bool waitEndOfFrame;
        internal Coroutine waitCoroutine;
        internal AsyncOperation waitOperation;

        internal void Clear()
        {
            waitFrame = int.MaxValue;
            waitTime = -1;
            waitEndOfFrame = false;
            waitCoroutine = null;
            waitOperation = null;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        internal void Complete() => isDone = true;
    }
}
