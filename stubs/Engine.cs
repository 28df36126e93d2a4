// Stand-in for Unity's player loop and scene: the live objects, their messages, deferred destroys
// and instantiation. Frame, Quit and Reset are host controls for the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Graphic> DirtyGraphics = new List<Graphic>();

        /// <summary>
        /// Runs n frames of 0.02 s: FixedUpdate, physics, Update, LateUpdate, graphic rebuilds,
        /// pending destroys, then key presses clear.
        /// </summary>
        public static void Frame(int n = 1)
        {
            for (int i = 0; i < n; i++)
            {
                Time.time += Time.deltaTime;
                // Exactly one FixedUpdate and one physics step of Time.deltaTime run per frame.
                // Unity instead runs as many fixed steps as the elapsed time needs, which can be
                // zero or several.
                Broadcast("FixedUpdate");
                foreach (Rigidbody body in Live<Rigidbody>())
                {
                    body.Step(Time.deltaTime);
                }
                Broadcast("Update");
                Broadcast("LateUpdate");
                foreach (Graphic graphic in DirtyGraphics.ToArray())
                {
                    DirtyGraphics.Remove(graphic);
                    graphic.Rebuild();
                }
                ProcessDestroys();
                Input.EndFrame();
            }
        }

        /// <summary>
        /// Only OnApplicationQuit is sent. Unity goes on to tear down the scene on quit, sending
        /// OnDisable and OnDestroy, which this stub never does.
        /// </summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
        }

        /// <summary>
        /// Empties the scene, the loaded bundles, the keys and the joysticks for the next test.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in Objects.Where(o => o.transform.parent == null).ToArray())
            {
                DestroyNow(gameObject);
            }
            PendingDestroy.Clear();
            DirtyGraphics.Clear();
            AssetBundle.Loaded.Clear();
            Input.ReleaseAll();
            Rewired.ReInput.Clear();
        }

        internal static IEnumerable<T> Live<T>()
        {
            return Objects.Where(o => o.activeInHierarchy).SelectMany(o => o._components).Where(c => c._awoken).OfType<T>().ToArray();
        }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (Component component in Live<Component>())
            {
                if (!component._destroyed && component.gameObject.activeInHierarchy && (!(component is Behaviour behaviour) || behaviour.enabled))
                {
                    Send(component, message, args);
                }
            }
        }

        internal static void Send(Component component, string message, params object[] args)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args.Select(a => a.GetType()).ToArray(), null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(component, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        // As in Unity, an exception in a message is logged and the frame goes on.
                        Console.Error.WriteLine(e.InnerException);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Only Awake is sent. Unlike Unity, no OnEnable follows for an enabled behaviour, and no
        /// Start is ever sent before its first Update.
        /// </summary>
        internal static void Awake(Component component)
        {
            component._awoken = true;
            Send(component, "Awake");
        }

        internal static void ProcessDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] pending = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object obj in pending)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is Component component)
            {
                Retire(component, component.gameObject.activeInHierarchy);
                component.gameObject._components.Remove(component);
                return;
            }
            GameObject gameObject = (GameObject)obj;
            List<GameObject> tree = gameObject.Tree();
            bool[] active = tree.Select(o => o.activeInHierarchy).ToArray();
            for (int i = 0; i < tree.Count; i++)
            {
                foreach (Component each in tree[i]._components.ToArray())
                {
                    Retire(each, active[i]);
                }
                tree[i]._destroyed = true;
                Objects.Remove(tree[i]);
            }
            gameObject.transform.SetParent(null);
        }

        // Sends OnDisable, then OnDestroy, to a component that was awoken, and marks it destroyed.
        private static void Retire(Component component, bool active)
        {
            if (component._awoken && active)
            {
                Send(component, "OnDisable");
            }
            if (component._awoken)
            {
                Send(component, "OnDestroy");
            }
            component._destroyed = true;
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name, false);
            copy._components.Clear();
            foreach (Component component in original._components)
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                copy._components.Add(clone);
                if (clone is Transform transform)
                {
                    copy.transform = transform;
                }
            }
            copy.SetActiveSilently(original.activeSelf);
            copy.transform.SetParent(parent);
            foreach (Transform child in original.transform._children)
            {
                Clone(child.gameObject, copy.transform);
            }
            if (parent == null && copy.activeInHierarchy)
            {
                foreach (Component component in copy.Tree().Where(o => o.activeInHierarchy).SelectMany(o => o._components).ToArray())
                {
                    Awake(component);
                }
            }
            return copy;
        }

        // Events and lists are per instance, so a copy gets its own with the original's contents.
        internal static void SeparateFields(object copy)
        {
            for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType))
                    {
                        // The copy's event starts with no listeners at all. Unity's Instantiate
                        // carries over the persistent listeners set in the inspector.
                        field.SetValue(copy, Activator.CreateInstance(field.FieldType));
                    }
                    else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        field.SetValue(copy, Activator.CreateInstance(field.FieldType, field.GetValue(copy)));
                    }
                }
            }
        }
    }
}
