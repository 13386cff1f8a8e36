// Stand-in for the Unity engine, not the engine itself: the player loop that Unity runs, the static
// services the game's code calls (Time, Input, Debug, PlayerPrefs, RenderSettings), and the
// stand-in-only calls that do Unity's part for the example and the tests: run a frame, empty the
// scene, press the mouse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static bool MouseDown;
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static int _frame;

        /// <summary>
        /// One frame of 1/60 s: Start, Update, coroutines, LateUpdate, physics, particle systems,
        /// then the frame's destroys.
        /// </summary>
        public static void RunFrame()
        {
            _frame++;
            Time.time += Time.deltaTime;
            MonoBehaviour[] behaviours = Live<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && IsLive(behaviour))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            CallEach(behaviours, "Update");
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (!coroutine.stopped && coroutine.frame < _frame)
                {
                    Step(coroutine);
                }
            }
            CallEach(behaviours, "LateUpdate");
            Physics.Step(Time.deltaTime);
            foreach (ParticleSystem particleSystem in Live<ParticleSystem>().ToArray())
            {
                particleSystem.Tick(Time.deltaTime);
            }
            while (DestroyQueue.Count > 0)
            {
                Object[] batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj);
                }
            }
            Coroutines.RemoveAll(coroutine => coroutine.stopped);
            MouseDown = false;
        }

        /// <summary>Empties the scene and the player's state, as a fresh start of the game.</summary>
        public static void Clear()
        {
            foreach (GameObject obj in Objects)
            {
                MarkDestroyed(obj);
            }
            Objects.Clear();
            Coroutines.Clear();
            DestroyQueue.Clear();
            _frame = 0;
            Time.time = 0;
            MouseDown = false;
            Input.mousePosition = Vector3.zero;
            PlayerPrefs.Values.Clear();
            RenderSettings.skybox = null;
            RenderSettings.fogColor = default;
        }

        /// <summary>The left button goes down at this screen point for the next frame.</summary>
        public static void PressMouse(Vector2 point)
        {
            Input.mousePosition = point;
            MouseDown = true;
        }

        internal static IEnumerable<T> Live<T>() =>
            Objects.Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<T>()).ToList();

        private static bool IsLive(Component component) => !component.destroyed && component.gameObject.activeInHierarchy;

        private static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.SelectMany(child => Tree(child.gameObject)));

        internal static void Destroy(Object obj)
        {
            if (!(obj is null))
            {
                DestroyQueue.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed || !(obj is GameObject root))
            {
                obj.destroyed = true;
                return;
            }
            List<GameObject> tree = Tree(root).ToList();
            foreach (GameObject each in tree)
            {
                foreach (MonoBehaviour behaviour in each.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (behaviour.awoken)
                    {
                        Call(behaviour, "OnDestroy");
                    }
                }
            }
            root.transform.SetParent(null, false);
            foreach (GameObject each in tree)
            {
                MarkDestroyed(each);
                Objects.Remove(each);
            }
            StopInactiveCoroutines();
        }

        private static void MarkDestroyed(GameObject obj)
        {
            obj.destroyed = true;
            obj.components.ForEach(component => component.destroyed = true);
        }

        internal static void Activate(GameObject root)
        {
            foreach (GameObject each in Tree(root).Where(obj => obj.activeInHierarchy).ToList())
            {
                foreach (MonoBehaviour behaviour in each.components.OfType<MonoBehaviour>().ToArray())
                {
                    Wake(behaviour);
                }
            }
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            Call(behaviour, "OnEnable");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Console.WriteLine($"Error: Coroutine couldn't be started because the game object '{owner.gameObject.name}' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.frame = _frame;
            if (!coroutine.routine.MoveNext())
            {
                coroutine.stopped = true;
            }
        }

        internal static void StopInactiveCoroutines()
        {
            foreach (Coroutine coroutine in Coroutines)
            {
                if (!IsLive(coroutine.owner))
                {
                    coroutine.stopped = true;
                }
            }
        }

        /// <summary>
        /// Null public and [SerializeField] fields of type string, List, array or UnityEvent get empty
        /// values, as the engine's serializer gives them.
        /// </summary>
        internal static void FillSerializedFields(Component component)
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Declared))
                {
                    Type fieldType = field.FieldType;
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null)
                    {
                        continue;
                    }
                    if (fieldType == typeof(string))
                    {
                        field.SetValue(component, "");
                    }
                    else if (fieldType.IsArray)
                    {
                        field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
                    }
                    else if (typeof(IList).IsAssignableFrom(fieldType) || typeof(UnityEvent).IsAssignableFrom(fieldType))
                    {
                        field.SetValue(component, Activator.CreateInstance(fieldType));
                    }
                }
            }
        }

        /// <summary>
        /// Copies the original's whole object hierarchy with every component and field value; fields
        /// and list items that point inside the copied hierarchy point at the copies.
        /// </summary>
        internal static T Clone<T>(T original, Transform parent, (Vector3, Quaternion)? place = null) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.transform.SetParent(parent, false);
            if (place.HasValue)
            {
                copy.transform.position = place.Value.Item1;
                copy.transform.rotation = place.Value.Item2;
            }
            if (copy.activeInHierarchy)
            {
                Activate(copy);
            }
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { active = source.active, layer = source.layer };
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = copy;
            map[from] = to;
            foreach (Component component in source.components.Where(component => !(component is Transform)))
            {
                Component clone = (Component)Activator.CreateInstance(component.GetType());
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (Transform child in from.children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(to, false);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Declared))
                {
                    if (!typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(to, Remap(field.GetValue(from), map));
                    }
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }

        /// <summary>Calls the named method on every behaviour of the object; false when none has it.</summary>
        internal static bool Send(GameObject target, string methodName, params object[] args)
        {
            bool found = false;
            foreach (MonoBehaviour behaviour in target.components.OfType<MonoBehaviour>().ToArray())
            {
                found |= Call(behaviour, methodName, args);
            }
            return found;
        }

        private static void CallEach(MonoBehaviour[] behaviours, string methodName)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (IsLive(behaviour))
                {
                    Call(behaviour, methodName);
                }
            }
        }

        private static bool Call(MonoBehaviour behaviour, string methodName, params object[] args)
        {
            Type type = behaviour.GetType();
            if (!Methods.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type each = type; method == null && each != typeof(MonoBehaviour); each = each.BaseType)
                {
                    method = each.GetMethod(methodName, Declared);
                }
                Methods[(type, methodName)] = method;
            }
            if (method == null || method.GetParameters().Length != args.Length)
            {
                return false;
            }
            method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
            return true;
        }
    }

    public static class Time
    {
        public static float deltaTime => 1f / 60f;
        public static float time { get; internal set; }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.MouseDown;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, int> Values = new Dictionary<string, int>();

        public static void SetInt(string key, int value) => Values[key] = value;
        public static int GetInt(string key) => Values.TryGetValue(key, out int value) ? value : 0;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static Color fogColor { get; set; }
    }
}
