// Stand-in for Unity's frame loop and physics, which the host (example/ and the tests) runs a frame at a time:
// Start before a component's first frame, then FixedUpdate, a plain physics step, Update, the coroutines,
// the Invoke calls that are due and LateUpdate. An exception in a script prints and ends that call or coroutine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float step = 1 / 60f;
        public static bool quit;
        internal static List<GameObject> scene = new List<GameObject>();
        internal static List<(float time, MonoBehaviour behaviour, string method)> invokes = new List<(float, MonoBehaviour, string)>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int frame;

        // a new, empty scene: what a restart of the game starts from
        public static void Reset()
        {
            scene.Clear(); invokes.Clear(); routines.Clear(); touching.Clear();
            quit = false;
            Time.time = 0;
            PlayerPrefs.values = null;
        }

        // a prefab is an asset: only its instances take part in the loop
        public static void Asset(GameObject prefab) => scene.Remove(prefab);

        public static void Frame()
        {
            frame++;
            Time.time += step;
            for (var waiting = Behaviours().Where(b => !b.started).ToList(); waiting.Count > 0; waiting = Behaviours().Where(b => !b.started).ToList())
                foreach (var behaviour in waiting)
                {
                    behaviour.started = true;
                    if (Call(behaviour, "Start") is IEnumerator routine) Start(routine);
                }
            foreach (var behaviour in Behaviours()) Call(behaviour, "FixedUpdate");
            Physics();
            foreach (var behaviour in Behaviours()) Call(behaviour, "Update");
            foreach (var routine in routines.ToList()) if (routine.frame != frame && Ready(routine)) Step(routine);
            foreach (var due in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(due);
                Call(due.behaviour, due.method);
            }
            foreach (var behaviour in Behaviours()) Call(behaviour, "LateUpdate");
            Input.mouseButtonDown = false;
            Input.keysUp.Clear();
        }

        static List<MonoBehaviour> Behaviours() => scene.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        internal static object Call(Component target, string name, params object[] args)
        {
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, args.Select(a => a.GetType()).ToArray(), null);
            try { return method?.Invoke(target, args); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); return null; }
        }

        // runs at once to its first yield, as in Unity
        internal static Coroutine Start(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine };
            Step(coroutine);
            if (!coroutine.done) routines.Add(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            coroutine.frame = frame;
            try
            {
                if (coroutine.routine.MoveNext())
                {
                    coroutine.wait = coroutine.routine.Current;
                    if (coroutine.wait is WaitForSeconds wait) coroutine.until = Time.time + wait.seconds;
                    return;
                }
            }
            catch (Exception e) { Console.Error.WriteLine(e); }
            coroutine.done = true;
            routines.Remove(coroutine);
        }

        // null, WaitForFixedUpdate and WaitForEndOfFrame resume the next frame
        static bool Ready(Coroutine coroutine) => coroutine.wait switch
        {
            WaitForSeconds => Time.time >= coroutine.until,
            Coroutine other => other.done,
            _ => true
        };

        // forces and drag change the velocity, which moves the body; spheres that come to overlap collide
        static void Physics()
        {
            var bodies = scene.Select(g => g.GetComponent<Rigidbody>()).Where(b => b != null).ToList();
            foreach (var body in bodies)
            {
                body.velocity = (body.velocity + body.force * step) * Math.Max(0, 1 - body.drag * step);
                body.force = Vector3.zero;
                body.position += body.velocity * step;
            }
            var spheres = bodies.Select(b => b.GetComponent<SphereCollider>()).Where(s => s != null && !s.isTrigger).ToList();
            for (int i = 0; i < spheres.Count; ++i)
                for (int j = i + 1; j < spheres.Count; ++j)
                {
                    SphereCollider a = spheres[i], b = spheres[j];
                    var pair = (a.gameObject, b.gameObject);
                    if (Vector3.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius) touching.Remove(pair);
                    else if (touching.Add(pair))
                    {
                        var relative = a.rigidbody.velocity - b.rigidbody.velocity;
                        Collide(a.gameObject, relative);
                        Collide(b.gameObject, relative * -1);
                    }
                }
        }

        static void Collide(GameObject gameObject, Vector3 relativeVelocity)
        {
            foreach (var behaviour in gameObject.components.OfType<MonoBehaviour>().ToList())
                Call(behaviour, "OnCollisionEnter", new Collision { relativeVelocity = relativeVelocity });
        }
    }
}
