// Stand-in for Unity's player loop: the scene's objects, the messages sent to behaviours, the copy made by
// Instantiate, and Frame, the host's call that runs one frame of the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.ToList().SelectMany(child => Tree(child.gameObject)));

        internal static IEnumerable<GameObject> AllObjects() => roots.ToList().SelectMany(Tree);

        /// <summary>
        /// Runs one frame of the given length: Start for behaviours that have not started, Update,
        /// the agents' movement, trigger contacts, then LateUpdate.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => !b.started).ToList())
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().ToList())
                if (behaviour.started) Send(behaviour, "Update");
            foreach (Component component in Live<Component>().ToList())
                if (component != null) component.Simulate(deltaTime);
            Collider[] colliders = Live<Collider>().Where(c => c.enabled).ToArray();
            // Only OnTriggerStay is sent, once a frame for each overlapping pair, and no Rigidbody
            // is needed; Unity also sends OnTriggerEnter and OnTriggerExit and needs a Rigidbody
            // on one side.
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
                foreach (Collider other in colliders)
                    if (other.gameObject != trigger.gameObject && trigger.bounds.Intersects(other.bounds))
                        foreach (MonoBehaviour behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().ToList())
                            Send(behaviour, "OnTriggerStay", other);
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().ToList())
                if (behaviour.started) Send(behaviour, "LateUpdate");
        }

        private static IEnumerable<T> Live<T>() where T : Component =>
            Object.FindObjectsOfType<T>().Where(c => !(c is Behaviour b) || b.enabled);

        private static void Send(Component target, string message, params object[] args)
        {
            if (target == null || (target is Behaviour b && !b.enabled && message != "OnDestroy")) return;
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[(type, message)] = method;
            }
            // An exception in a message goes straight to the caller of Frame and ends the frame
            // there, while Unity logs the exception and goes on with the other behaviours.
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void Awake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }
        }

        internal static void Awaken(GameObject root)
        {
            foreach (Component component in Tree(root).Where(o => o.activeInHierarchy).SelectMany(o => o.components).ToList())
                Awake(component);
        }

        internal static void DestroyComponent(Component component)
        {
            if (component.destroyed) return;
            component.destroyed = true;
            if (component is MonoBehaviour behaviour && behaviour.awoken) Send(behaviour, "OnDestroy");
        }

        internal static void DestroyObject(GameObject target)
        {
            foreach (GameObject gameObject in Tree(target).ToList())
            {
                foreach (Component component in gameObject.components.ToList()) DestroyComponent(component);
                gameObject.destroyed = true;
            }
            target.transform.SetParent(null, false);
            roots.Remove(target);
        }

        /// <summary>
        /// Copies a hierarchy as Instantiate does: each component is made anew, so fields that Unity does
        /// not copy keep the values the class starts with, and then its public fields are copied, a
        /// reference into the copied hierarchy pointing at the same place in the copy.
        /// </summary>
        internal static GameObject Copy(GameObject source)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject CopyTree(GameObject original, Transform parent)
            {
                GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name)
                {
                    layer = original.layer,
                    tag = original.tag
                };
                copy.SetActive(original.activeSelf);
                if (parent != null) copy.transform.SetParent(parent, false);
                map[original] = copy;
                map[original.transform] = copy.transform;
                foreach (Component component in original.components.Skip(1))
                {
                    Component made = (Component)Activator.CreateInstance(component.GetType(), true);
                    made.gameObject = copy;
                    copy.components.Add(made);
                    map[component] = made;
                }
                foreach (Transform child in original.transform.children) CopyTree(child.gameObject, copy.transform);
                return copy;
            }
            GameObject root = CopyTree(source, null);
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
                foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    object value = field.GetValue(pair.Key);
                    field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value);
                }
            return root;
        }
    }
}
