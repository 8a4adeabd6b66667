// Stand-in for the Unity engine's host program (UnityEngine): loading a scene, prefabs, the serializer's part, the
// frame loop with its messages, coroutines, deferred destruction and the renderer's turn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering.Universal;

namespace UnityEngine
{
    public static class Host
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float wake;
            public int frame;
        }

        private static readonly List<Component> components = new();
        private static readonly List<Component> pending = new();
        private static readonly List<Routine> routines = new();
        private static readonly List<Object> doomed = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        private static bool loading, initialized;

        public static readonly ScriptableRenderer Renderer = new UniversalRenderer();

        public static void LoadScene(Action build)
        {
            foreach (Component root in components.Where(c => c is Transform { parent: null }).ToArray())
                DestroyNow(root.gameObject);
            routines.Clear();
            doomed.Clear();
            Renderer.rendererFeatures.Clear();

            loading = true;
            build();
            loading = false;
            Component[] loaded = pending.ToArray();
            pending.Clear();
            foreach (Component c in loaded)
                if (!c.awoken && Active(c.gameObject)) Wake(c);

            if (initialized) return;
            initialized = true;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Stubs")))
                foreach (MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) method.Invoke(null, null);
        }

        public static GameObject Prefab(string name) => new(name) { prefab = true };

        public static void Set(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, Members);
                if (info == null) continue;
                info.SetValue(target, value);
                return;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static void Frame()
        {
            Time.frameCount++;
            Component[] live = Live().ToArray();
            foreach (Component c in live)
                if (c is Behaviour { enabled: true } && c.awoken && !c.started)
                {
                    c.started = true;
                    Send(c, "Start");
                }
            // FixedUpdate runs exactly once per frame here, just before Update, whereas Unity runs
            // it zero or more times per frame on its own fixed timestep.
            Call(live, "FixedUpdate");
            Call(live, "Update");
            foreach (Routine routine in routines.ToArray())
                if (routine.frame < Time.frameCount && routine.wake <= Time.time + 0.0001f) Step(routine);
            Call(live, "LateUpdate");
            Renderer.Render();
            InputSystem.InputSystem.EndFrame();
            foreach (Object obj in doomed.ToArray()) DestroyNow(obj);
            doomed.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = 0; i < MathF.Round(seconds / Time.fixedDeltaTime); i++) Frame();
        }

        internal static IEnumerable<Component> Live() => components.Where(c => Active(c.gameObject));

        internal static bool Active(GameObject go) => go.activeInHierarchy && !go.destroyed && !go.transform.Root.gameObject.prefab;

        internal static Component Attach(GameObject go, Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = go;
            go.components.Add(component);
            components.Add(component);
            return component;
        }

        internal static void Activate(IEnumerable<Component> added)
        {
            if (loading) pending.AddRange(added);
            else foreach (Component c in added.ToArray()) if (Active(c.gameObject)) Wake(c);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (loading || go.transform.Root.gameObject.prefab) return;
            foreach (Component c in go.components.ToArray())
                if (active) Wake(c);
                else if (c.awoken && c is Behaviour { enabled: true }) Send(c, "OnDisable");
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, active);
        }

        private static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour { enabled: true }) Send(c, "OnEnable");
        }

        private static void Call(Component[] live, string message)
        {
            foreach (Component c in live)
                if (c is Behaviour { enabled: true } && c.started && Active(c.gameObject)) Send(c, message);
        }

        internal static void Send(Component c, string message)
        {
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, Members, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            method?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body) => Step(new Routine { owner = owner, body = body });

        private static void Step(Routine routine)
        {
            routines.Remove(routine);
            if (!Active(routine.owner.gameObject) || !routine.body.MoveNext()) return;
            // Only WaitForSeconds sets a delay here. Any other yielded value waits until the next
            // frame and then resumes after Update. That includes Unity's WaitForFixedUpdate,
            // WaitForEndOfFrame or a nested IEnumerator. Unity would instead wait for that point
            // in the frame or run the nested routine to its end first.
            routine.wake = Time.time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : 0f);
            routine.frame = Time.frameCount;
            routines.Add(routine);
        }

        internal static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            copy.name += "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Activate(copy.Below(true));
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1)) map[c] = Attach(copy, c.GetType());
            foreach (Transform child in original.transform.children) Copy(child.gameObject, map).transform.Attach(copy.transform);
            return copy;
        }

        /// <summary>
        /// Only Object references, arrays, value types and strings are carried over. A field
        /// holding a List or a serializable class keeps whatever the new component's constructor
        /// gave it, whereas Unity's Instantiate copies such fields too. Arrays other than Object
        /// arrays are copied shallowly.
        /// </summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(Members))
                {
                    if (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) continue;
                    object value = field.GetValue(from);
                    if (value is Object[] objects)
                    {
                        var copies = (Object[])objects.Clone();
                        for (int i = 0; i < copies.Length; i++) copies[i] = Remap(copies[i], map);
                        field.SetValue(to, copies);
                    }
                    else if (value is Object obj) field.SetValue(to, Remap(obj, map));
                    else if (value is Array array) field.SetValue(to, array.Clone());
                    else if (value is ValueType || value is string) field.SetValue(to, value);
                }
        }

        private static Object Remap(Object obj, Dictionary<Object, Object> map) => obj is not null && map.TryGetValue(obj, out Object copy) ? copy : obj;

        internal static void Destroy(Object obj)
        {
            if (obj != null) doomed.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = Active(go);
                foreach (Component c in go.components)
                {
                    if (active && c.awoken && c is Behaviour { enabled: true }) Send(c, "OnDisable");
                    if (c.awoken) Send(c, "OnDestroy");
                    c.destroyed = true;
                    components.Remove(c);
                }
                go.transform.Attach(null);
            }
            // Destroying a single component only marks it destroyed here. It gets no OnDisable or
            // OnDestroy and stays on its GameObject, whereas Unity sends both messages and removes
            // the component.
            obj.destroyed = true;
        }
    }
}
