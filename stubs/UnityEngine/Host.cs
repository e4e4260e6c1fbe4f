// Stand-in for Unity's engine (UnityEngine): the host side that the Unity player had. It keeps the scene, runs the
// frame loop at a fixed step (Start, Update, Invoke, coroutines, LateUpdate, deferred Destroy), loads the scenes
// that the start program registers, clones objects, delivers messages, and reports what a person would see or hear.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public static Action<string> Output = Console.WriteLine;
        public static float DeltaTime = 0.02f;
        public static List<Exception> Exceptions = new List<Exception>();
        public static bool QuitRequested;
        public static Dictionary<string, string> Resolve = new Dictionary<string, string>();

        internal static List<Transform> s_Roots = new List<Transform>();
        internal static double s_dTime;
        internal static int s_iFrame;
        internal static bool s_bBuilding;
        internal static string s_strLevel = "", s_strPendingLevel;
        internal static HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<KeyValuePair<MonoBehaviour, string>> s_Invokes = new List<KeyValuePair<MonoBehaviour, string>>();
        static List<double> s_InvokeTimes = new List<double>();
        static List<Object> s_Destroys = new List<Object>();
        static Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
        const BindingFlags FLAGS = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // 存储根目录: MUSICBOX_SD, 默认工作目录下的 sdcard/
        public static string StorageRoot
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("MUSICBOX_SD");
                v = Path.GetFullPath(string.IsNullOrEmpty(v) ? "sdcard" : v);
                return v.EndsWith("/") ? v : v + "/";
            }
        }

        internal static int ScreenSize(int i)
        {
            string v = Environment.GetEnvironmentVariable("MUSICBOX_SCREEN");
            string[] wh = (string.IsNullOrEmpty(v) ? "854x480" : v).Split('x');
            return int.Parse(wh[i]);
        }

        public static IEnumerable<GameObject> Roots
        {
            get
            {
                foreach (Transform t in s_Roots.ToArray())
                    if (t.gameObject.InScene) yield return t.gameObject;
            }
        }

        public static void Report(string kind, string text) { Output("[" + kind + "] " + text); }
        public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }
        public static void KeyDown(KeyCode key) { s_Keys.Add(key); }
        public static void MakePrefab(GameObject go) { go.m_bPrefab = true; }
        public static AudioClip BlankClip(string name) { return new AudioClip(new byte[0], name); }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / DeltaTime); i > 0; i--) Step();
        }

        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            for (int i = (int)Math.Round(maxSeconds / DeltaTime); i > 0 && !done(); i--) Step();
            return done();
        }

        public static void Step()
        {
            s_iFrame++;
            s_dTime += DeltaTime;
            if (s_strPendingLevel != null) LoadLevel();
            List<MonoBehaviour> list = Behaviours();
            foreach (MonoBehaviour mb in list)
                if (Runs(mb) && !mb.m_bStarted)
                {
                    mb.m_bStarted = true;
                    IEnumerator it = Call(mb, "Start") as IEnumerator;
                    if (it != null) StartCoroutine(mb, it);
                }
            foreach (MonoBehaviour mb in list)
                if (Runs(mb) && mb.m_bStarted) Call(mb, "Update");
            RunInvokes();
            RunCoroutines();
            foreach (MonoBehaviour mb in list)
                if (Runs(mb) && mb.m_bStarted) Call(mb, "LateUpdate");
            while (s_Destroys.Count > 0)
            {
                Object[] arr = s_Destroys.ToArray();
                s_Destroys.Clear();
                foreach (Object o in arr) DestroyNow(o);
            }
            s_Keys.Clear();
        }

        // 应用切到后台/回到前台: 发给所有脚本的 OnApplicationPause
        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                MethodInfo m = FindMethod(mb.GetType(), "OnApplicationPause", paused, true);
                if (mb.m_bAwoken && m != null) Invoke(mb, m, m.GetParameters().Length == 0 ? null : new object[] { paused });
            }
        }

        // 测试用: 清空场景、协程、时间与设置
        public static void Reset()
        {
            foreach (Transform t in s_Roots.ToArray()) DestroyNow(t.gameObject);
            s_Roots.Clear(); s_Coroutines.Clear(); s_Invokes.Clear(); s_InvokeTimes.Clear(); s_Destroys.Clear(); s_Keys.Clear();
            s_dTime = 0; s_iFrame = 0; s_strLevel = ""; s_strPendingLevel = null;
            QuitRequested = false;
            Exceptions.Clear();
            PlayerPrefs.Reload();
            Random.s_Rand = Random.NewRandom();
        }

        static void LoadLevel()
        {
            string strName = s_strPendingLevel;
            s_strPendingLevel = null;
            foreach (Transform t in s_Roots.ToArray())
                if (!t.gameObject.m_bDontDestroy) DestroyNow(t.gameObject);
            s_strLevel = strName;
            Report("scene", strName);
            Action build;
            if (!s_Scenes.TryGetValue(strName, out build)) return;
            s_bBuilding = true;
            try { build(); }
            catch (Exception e) { Fail(e); }
            finally { s_bBuilding = false; }
            foreach (Transform t in s_Roots.ToArray())
                if (t.gameObject.InScene) AwakenTree(t.gameObject);
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_bDestroyed && mb.m_bAwoken && mb.m_bEnabled && mb.m_GameObject.m_bActive && mb.m_GameObject.InScene;
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in Roots) Collect(go.transform, list);
            return list;
        }

        static void Collect(Transform t, List<MonoBehaviour> list)
        {
            foreach (Component c in t.gameObject.m_Components.ToArray())
                if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
            foreach (Transform child in t.m_Children.ToArray()) Collect(child, list);
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb == null || mb.m_bDestroyed) return;
            if (!mb.m_bAwoken)
            {
                mb.m_bAwoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_bEnabled && !mb.m_bDestroyed) Call(mb, "OnEnable");
        }

        static void AwakenTree(GameObject go)
        {
            if (!go.m_bActive) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_bAwoken) Awaken(mb);
            }
            foreach (Transform t in go.transform.m_Children.ToArray()) AwakenTree(t.gameObject);
        }

        #region 方法调用
        static MethodInfo FindMethod(Type type, string name, object value, bool hasValue)
        {
            string strKey = type.FullName + ":" + name + ":" + (hasValue ? (value == null ? "null" : value.GetType().FullName) : "");
            MethodInfo found;
            if (s_Methods.TryGetValue(strKey, out found)) return found;
            MethodInfo noArg = null, oneArg = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && oneArg == null && noArg == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(FLAGS))
                {
                    if (m.Name != name || m.IsGenericMethod) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) noArg = m;
                    else if (ps.Length == 1 && hasValue && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) oneArg = m;
                }
            return s_Methods[strKey] = oneArg ?? noArg;
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, null, false);
            return m == null ? null : Invoke(mb, m, null);
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Fail(e.InnerException); }
            return null;
        }

        static void Fail(Exception e)
        {
            Exceptions.Add(e);
            string[] lines = e.ToString().Split('\n');
            Report("exception", string.Join("\n", lines, 0, Math.Min(lines.Length, 6)));
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool bFound = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_bDestroyed) continue;
                MethodInfo m = FindMethod(mb.GetType(), name, value, hasValue);
                if (m == null) continue;
                bFound = true;
                IEnumerator it = Invoke(mb, m, m.GetParameters().Length == 0 ? null : new object[] { value }) as IEnumerator;
                if (it != null) StartCoroutine(mb, it);
            }
            if (!bFound && options == SendMessageOptions.RequireReceiver)
                Report("log", "SendMessage " + name + " has no receiver!");
        }
        #endregion

        #region 协程与 Invoke
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.m_It = routine;
            co.m_Owner = mb;
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            try
            {
                if (!co.m_It.MoveNext())
                {
                    co.m_bDone = true;
                    return;
                }
            }
            catch (Exception e)
            {
                co.m_bDone = true;
                Fail(e);
                return;
            }
            object cur = co.m_It.Current;
            co.m_iFrame = s_iFrame;
            co.m_Wait = cur is Coroutine || cur is WWW ? cur : null;
            co.m_fUntil = cur is WaitForSeconds ? Time.time + ((WaitForSeconds)cur).m_fSeconds : 0f;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_bDone) continue;
                if (!co.m_Owner)
                {
                    co.m_bDone = true;
                    continue;
                }
                if (co.m_iFrame == s_iFrame || Time.time < co.m_fUntil) continue;
                if (co.m_Wait is Coroutine && !((Coroutine)co.m_Wait).m_bDone) continue;
                if (co.m_Wait is WWW && !((WWW)co.m_Wait).isDone) continue;
                Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_bDone);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine co in s_Coroutines)
                if (co.m_Owner == (object)mb) co.m_bDone = true;
        }

        internal static void Invoke(MonoBehaviour mb, string name, float time)
        {
            s_Invokes.Add(new KeyValuePair<MonoBehaviour, string>(mb, name));
            s_InvokeTimes.Add(s_dTime + time);
        }

        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            for (int i = s_Invokes.Count - 1; i >= 0; i--)
                if (s_Invokes[i].Key == (object)mb && s_Invokes[i].Value == name)
                {
                    s_Invokes.RemoveAt(i);
                    s_InvokeTimes.RemoveAt(i);
                }
        }

        static void RunInvokes()
        {
            for (int i = 0; i < s_Invokes.Count; )
            {
                KeyValuePair<MonoBehaviour, string> inv = s_Invokes[i];
                if (inv.Key && s_InvokeTimes[i] > s_dTime + 1e-6)
                {
                    i++;
                    continue;
                }
                s_Invokes.RemoveAt(i);
                s_InvokeTimes.RemoveAt(i);
                if (inv.Key) Call(inv.Key, inv.Value);
                i = 0;
            }
        }
        #endregion

        #region 查找、复制与销毁
        internal static GameObject Find(string path)
        {
            if (!path.StartsWith("/"))
            {
                foreach (GameObject root in Roots)
                {
                    // A name with '/' but no leading slash is matched whole against object names
                    // here, while Unity's GameObject.Find treats it as a path.
                    Transform t = FindByName(root.transform, path);
                    if (t != null) return t.gameObject;
                }
                return null;
            }
            List<Transform> level = new List<Transform>();
            foreach (GameObject root in Roots) level.Add(root.transform);
            Transform found = null;
            foreach (string strName in path.Substring(1).TrimEnd('/').Split('/'))
            {
                found = null;
                foreach (Transform t in level)
                    if (t.name == strName && (found == null || t.gameObject.m_bActive)) found = t;
                if (found == null) return null;
                level = found.m_Children;
            }
            return found.gameObject.m_bActive ? found.gameObject : null;
        }

        static Transform FindByName(Transform t, string name)
        {
            if (t.name == name && t.gameObject.m_bActive) return t;
            foreach (Transform child in t.m_Children)
            {
                Transform r = FindByName(child, name);
                if (r != null) return r;
            }
            return null;
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (GameObject root in Roots)
            {
                Object o = FindOfType(root.transform, type);
                if (o != null) return o;
            }
            return null;
        }

        static Object FindOfType(Transform t, Type type)
        {
            if (t.gameObject.m_bActive)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            foreach (Transform child in t.m_Children)
            {
                Object o = FindOfType(child, type);
                if (o != null) return o;
            }
            return null;
        }

        internal static Object Clone(Object orig)
        {
            GameObject go = orig as GameObject ?? (orig is Component ? ((Component)orig).gameObject : null);
            // Objects that are neither a GameObject nor a component come back unchanged, unlike
            // Unity's Instantiate, which copies them, for example a Material.
            if (go == null) return orig;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            bool bBuilding = s_bBuilding;
            s_bBuilding = true;
            GameObject clone = CopyTree(go, map, null);
            s_bBuilding = bBuilding;
            clone.name = go.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
            if (!s_bBuilding) AwakenTree(clone);
            return orig is Component ? map[orig] : clone;
        }

        static GameObject CopyTree(GameObject orig, Dictionary<Object, Object> map, Transform parent)
        {
            GameObject go = new GameObject(orig.name);
            map[orig] = go;
            map[orig.transform] = go.transform;
            go.m_bActive = orig.m_bActive;
            // Only position and scale are copied, so the clone keeps a default rotation, unlike
            // Unity's Instantiate.
            go.transform.localPosition = orig.transform.localPosition;
            go.transform.localScale = orig.transform.localScale;
            if (parent != null) go.transform.parent = parent;
            foreach (Component c in orig.m_Components)
            {
                if (c is Transform || c.m_bDestroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_GameObject = go;
                go.m_Components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in orig.transform.m_Children)
                if (!child.gameObject.m_bDestroyed) CopyTree(child.gameObject, map, go.transform);
            return go;
        }

        // 复制字段: 值类型/字符串照抄, 指向原层级内的对象改指复制品, 数组复制; 其余引用保持新实例自己的初值
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour) ((Behaviour)dst).m_bEnabled = ((Behaviour)src).m_bEnabled;
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(FLAGS))
                {
                    // Private fields are copied too, even without SerializeField, but fields of
                    // other reference types such as lists are left at the new instance's own
                    // values; Unity copies only serialized fields, lists and serializable classes
                    // included.
                    if ((f.Attributes & (FieldAttributes.NotSerialized | FieldAttributes.InitOnly)) != 0) continue;
                    Type ft = f.FieldType;
                    object v = f.GetValue(src);
                    if (ft.IsValueType || ft == typeof(string) || typeof(Object).IsAssignableFrom(ft)) f.SetValue(dst, Remap(v, map));
                    else if (ft.IsArray && v != null)
                    {
                        Type et = ft.GetElementType();
                        if (!et.IsValueType && et != typeof(string) && !typeof(Object).IsAssignableFrom(et)) continue;
                        Array a = (Array)((Array)v).Clone();
                        for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
                        f.SetValue(dst, a);
                    }
                }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object, n;
            return o != null && map.TryGetValue(o, out n) ? n : v;
        }

        internal static void DestroyLater(Object o)
        {
            if (o && !s_Destroys.Contains(o)) s_Destroys.Add(o);
        }

        static void DestroyNow(Object o)
        {
            if (!o) return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                Transform t = go.transform;
                DestroyTree(go);
                if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                else s_Roots.Remove(t);
            }
            else if (o is Transform) DestroyNow(((Transform)o).gameObject);
            else if (o is Component)
            {
                Kill((Component)o);
                ((Component)o).m_GameObject.m_Components.Remove((Component)o);
            }
            else o.m_bDestroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
            foreach (Component c in go.m_Components.ToArray()) Kill(c);
            go.m_bDestroyed = true;
        }

        static void Kill(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.m_bAwoken && !mb.m_bDestroyed)
            {
                if (mb.m_bEnabled && mb.m_GameObject.m_bActive && mb.m_GameObject.InScene) Call(mb, "OnDisable");
                Call(mb, "OnDestroy");
                StopCoroutines(mb);
            }
            c.m_bDestroyed = true;
        }
        #endregion
    }
}
