// Driver of the Unity engine stand-in (not a Unity API): the object registry, the lifecycle messages, Instantiate and
// Destroy, and the frame loop that the host runs. One frame is 1/60 s of game time; FixedUpdate runs at Time.fixedDeltaTime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static bool making_prefabs;
        static bool loading;
        static readonly List<Object> to_destroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> timed_destroy = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static double fixed_accumulator, scaled_time, fixed_time;
        public const float FrameTime = 1f / 60f;

        // ---- driver entries for the host ----
        /// <summary>Objects made until EndScene are woken (Awake/OnEnable) together at EndScene, as a loaded scene is.</summary>
        public static void BeginScene() { loading = true; }
        public static void EndScene()
        {
            loading = false;
            foreach (Component c in components.ToArray()) Wake(c);
        }
        /// <summary>Objects made while this is true are prefab templates: never live, only copied by Instantiate.</summary>
        public static bool MakingPrefabs { get { return making_prefabs; } set { making_prefabs = value; } }
        public static void Hold(IEnumerable<KeyCode> keys) { Input.held = new HashSet<KeyCode>(keys); }
        public static int FrameCount { get; private set; }
        /// <summary>The first scene object of that name, active or not (for the host's `show`).</summary>
        public static GameObject FindAny(string name) { return objects.Find(go => go.in_scene && !go.destroyed && go.name == name); }
        /// <summary>Drops every object, tween and physics contact, and restarts the clock (a new game in the same process).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) go.destroyed = true;
            foreach (Component c in components) c.destroyed = true;
            objects.Clear(); components.Clear(); to_destroy.Clear(); timed_destroy.Clear();
            fixed_accumulator = scaled_time = fixed_time = 0;
            Time.time = 0; Time.timeScale = 1;
            Input.held.Clear();
            Random.InitState(0);
            LeanTween.EngineReset();
            Physics2D.EngineReset();
        }

        public static void Frame()
        {
            Time.unscaledDeltaTime = FrameTime;
            Input.BeginFrame();
            double dt = FrameTime * (double)Time.timeScale;
            fixed_accumulator += dt;
            // No limit like Unity's Time.maximumDeltaTime caps these catch-up steps, so a large
            // timeScale runs every fixed step it owes within this one frame.
            while (Time.fixedDeltaTime > 0 && fixed_accumulator >= Time.fixedDeltaTime - 1e-7)
            {
                fixed_accumulator -= Time.fixedDeltaTime;
                fixed_time += Time.fixedDeltaTime;
                Time.time = (float)fixed_time;
                Time.deltaTime = Time.fixedDeltaTime;
                RunStarts();
                Broadcast("FixedUpdate");
                Physics2D.EngineStep(Time.fixedDeltaTime);
            }
            scaled_time += dt;
            fixed_time = scaled_time - fixed_accumulator;
            Time.time = (float)scaled_time;
            Time.deltaTime = (float)dt;
            RunStarts();
            Broadcast("Update");
            foreach (Component c in Live<Component>())
                if (!(c is Behaviour b) || b.enabled) Guard(c, "EngineUpdate", () => c.EngineUpdate());
            Broadcast("LateUpdate");
            LeanTween.EngineUpdate((float)dt, FrameTime);
            for (int i = timed_destroy.Count - 1; i >= 0; i--)
                if (timed_destroy[i].Key <= Time.time) { to_destroy.Add(timed_destroy[i].Value); timed_destroy.RemoveAt(i); }
            FlushDestroys();
            FrameCount++;
        }

        // ---- hooks for the rest of the stand-in ----
        internal static List<T> Live<T>()
        {
            List<T> list = new List<T>();
            for (int i = 0; i < components.Count; i++)
                if (components[i] is T t && !components[i].destroyed && components[i]._go.in_scene && components[i]._go.activeInHierarchy) list.Add(t);
            return list;
        }
        internal static void Send(GameObject go, string message, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) Message(c, message, arg);
        }

        internal static void Message(Component c, string name, object arg = null)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m == null) return;
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
            Guard(c, name, () => m.Invoke(c, args));
        }
        static void Guard(Component c, string name, Action call)
        {
            try { call(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Console.WriteLine("Exception in " + c.GetType().Name + "." + name + " (" + c.name + "): " + e);
            }
        }
        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
                if (found != null) break;
            }
            return methods[(type, name)] = found;
        }

        static void Broadcast(string message)
        {
            // Scripts get each message in the order their components were made, while Unity
            // follows the Script Execution Order settings and otherwise promises no order.
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
                if (b.enabled && b.started && !b.destroyed && b._go.activeInHierarchy) Message(b, message);
        }
        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour b in Live<MonoBehaviour>())
                    if (!b.started && b.awoken && b.enabled && b._go.activeInHierarchy) { b.started = true; any = true; Message(b, "Start"); }
                if (!any) break;
            }
        }

        // ---- object model ----
        internal static Component Attach(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c._go = go;
            go.components.Add(c);
            components.Add(c);
            return c;
        }
        internal static void Wake(Component c)
        {
            if (loading || c.awoken || c.destroyed || !c._go.in_scene || !c._go.activeInHierarchy) return;
            c.awoken = true;
            if (!(c is MonoBehaviour b)) return;
            Message(b, "Awake");
            if (b.enabled && !b.destroyed && b._go.activeInHierarchy) Message(b, "OnEnable");
        }
        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || !go.in_scene || loading) return;
            foreach (Component c in Hierarchy(go))
            {
                if (now) { if (!c.awoken) Wake(c); else if (c is MonoBehaviour b && b.enabled) Message(b, "OnEnable"); }
                else if (c.awoken && c is MonoBehaviour b && b.enabled) Message(b, "OnDisable");
                else if (c is Collider2D col) Physics2D.ColliderOff(col);
            }
        }
        // The components of go and of its children that are active in themselves (go's own flag is not looked at).
        static List<Component> Hierarchy(GameObject go)
        {
            List<Component> list = new List<Component>(go.components);
            foreach (Transform t in go._transform.children) if (t.gameObject.active_self) list.AddRange(Hierarchy(t.gameObject));
            return list;
        }
        internal static void SetInScene(GameObject go, bool in_scene)
        {
            go.in_scene = in_scene;
            foreach (Transform t in go._transform.children) SetInScene(t.gameObject, in_scene);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (t > 0) timed_destroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else to_destroy.Add(obj);
        }
        static void FlushDestroys()
        {
            while (to_destroy.Count > 0)
            {
                Object[] batch = to_destroy.ToArray();
                to_destroy.Clear();
                foreach (Object o in batch)
                {
                    if (o.destroyed) continue;
                    if (o is GameObject go) DestroyObject(go, true);
                    else if (o is Component c && !(c is Transform)) DestroyComponent(c);
                    else o.destroyed = true;
                }
            }
        }
        static void DestroyObject(GameObject go, bool root)
        {
            if (root && go._transform._parent != null) go._transform._parent.children.Remove(go._transform);
            foreach (Transform t in go._transform.children.ToArray()) DestroyObject(t.gameObject, false);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            objects.Remove(go);
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.awoken && c is MonoBehaviour b)
            {
                if (b.enabled && b._go.activeInHierarchy && b._go.in_scene) Message(b, "OnDisable");
                Message(b, "OnDestroy");
            }
            c.destroyed = true;
            c._go.components.Remove(c);
            components.Remove(c);
        }

        // ---- Instantiate: copies the hierarchy and the serialized field values, as Unity does ----
        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?._go;
            // Anything that is neither a GameObject nor a Component gets a shallow member-wise
            // copy whose fields still point at the original's arrays, lists and objects, while
            // Unity copies such an object through its serializer.
            if (src == null) return (T)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool was_prefabs = making_prefabs;
            making_prefabs = false;
            GameObject copy = CopyStructure(src, map);
            making_prefabs = was_prefabs;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            copy.name = src.name + "(Clone)";
            Transform tr = copy._transform;
            if (parent != null) { tr._parent = parent; parent.children.Add(tr); if (!parent._go.in_scene) SetInScene(copy, false); }
            else { tr.local_position = src._transform.position; tr.local_euler = src._transform.eulerAngles; }
            if (position.HasValue) tr.position = position.Value;
            if (rotation.HasValue) tr.eulerAngles = rotation.Value.eulerAngles;
            foreach (Component c in Hierarchy(copy)) Wake(c);
            return (T)map[original];
        }
        static GameObject CopyStructure(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(true) { name = src.name, layer = src.layer, tag = src.tag, active_self = src.active_self };
            objects.Add(go);
            map[src] = go;
            foreach (Component c in src.components)
            {
                Component n = Attach(go, c.GetType());
                if (n is Transform t) go._transform = t;
                map[c] = n;
            }
            foreach (Transform child in src._transform.children)
            {
                Transform t = CopyStructure(child.gameObject, map)._transform;
                t._parent = go._transform;
                go._transform.children.Add(t);
            }
            return go;
        }
        static readonly Assembly stand_in = typeof(Engine).Assembly;
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool all = t.Assembly == stand_in;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || (f.IsInitOnly && !all)) continue;
                    if (!all && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!all && !Serializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, all));
                }
            }
        }
        static bool Serializable(Type t)
        {
            // Arrays and lists nest here without limit, so a list of lists or an array of arrays
            // counts as serializable and is copied, while Unity's serializer drops such nested
            // containers.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Any non-generic struct passes here, while Unity serializes a custom struct only when
            // it is marked [Serializable].
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && !t.IsGenericType) || (t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t)
                    && !typeof(IEnumerable).IsAssignableFrom(t));
        }
        static object CopyValue(object v, Dictionary<Object, Object> map, bool all)
        {
            // A null field stays null in the copy, while Unity's serializer fills a null field of
            // a [Serializable] class type with a new instance.
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, all), i);
                return n;
            }
            Type type = v.GetType();
            if (v is IList list && type.IsGenericType)
            {
                IList n = (IList)Activator.CreateInstance(type);
                foreach (object e in list) n.Add(CopyValue(e, map, all));
                return n;
            }
            if (v is IDictionary dict && type.IsGenericType)
            {
                IDictionary n = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) n[e.Key] = CopyValue(e.Value, map, all);
                return n;
            }
            if (all || (type.Attributes & TypeAttributes.Serializable) == 0) return v;
            object copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
