// A plain stand-in for the Unity engine's player loop, which these machines lack: the host runs
// frames, moves the mouse and reports contacts; the stand-in sends the game's scripts their messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Invocation> invocations = new List<Invocation>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();

        // Host: one frame of game time. Awake, Start, the mouse, Update, Invoke, bodies, Destroy.
        public static void Frame(float seconds = 0.02f)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            // Awake waits for the next Frame here, so fields set right after AddComponent are in
            // place when it runs; Unity calls Awake inside AddComponent on an active object,
            // before those assignments.
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                Wake(behaviour);
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            if (Input.pressed != null && Input.down)
            {
                // OnMouseDown goes to the object named in Press, whatever lies under the mouse;
                // Unity picks it by a raycast against colliders.
                SendAll(Input.pressed, "OnMouseDown");
            }
            if (Input.pressed != null && Input.up)
            {
                SendAll(Input.pressed, "OnMouseUp");
            }
            // FixedUpdate and LateUpdate are never sent here, unlike Unity.
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                Send(behaviour, "Update");
            }
            RunInvocations();
            foreach (GameObject go in scene.ToArray())
            {
                Rigidbody2D body = go.GetComponent<Rigidbody2D>();
                if (body != null && go.activeSelf)
                {
                    go.transform.position += (Vector3)(body.velocity * Time.deltaTime);
                }
            }
            foreach (GameObject go in doomed.ToArray())
            {
                Remove(go);
            }
            doomed.Clear();
            if (Input.up)
            {
                Input.pressed = null;
            }
            Input.down = false;
            Input.up = false;
        }

        // Host: an empty scene and clock, for a new run.
        public static void Reset()
        {
            foreach (GameObject go in scene.ToArray())
            {
                Remove(go);
            }
            invocations.Clear();
            doomed.Clear();
            Time.time = 0f;
            Time.timeScale = 1f;
            Input.pressed = null;
            Input.down = false;
            Input.up = false;
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (!behaviour.awake)
            {
                behaviour.awake = true;
                Send(behaviour, "Awake");
            }
        }

        internal static void SendAll(GameObject go, string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
            {
                Send(behaviour, message, args);
            }
        }

        private static MonoBehaviour[] Behaviours()
        {
            return scene.Where(go => go.activeSelf && !go.destroyed)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
        }

        private static MethodInfo Method(MonoBehaviour behaviour, string name)
        {
            return behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        private static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = Method(behaviour, message);
            // A handler runs only when its parameter count matches, so an OnCollisionEnter2D
            // declared with no parameter is skipped here, while Unity calls it.
            if (method != null && method.GetParameters().Length == args.Length)
            {
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }

        private static void RunInvocations()
        {
            while (true)
            {
                Invocation next = invocations.Where(i => i.due <= Time.time).OrderBy(i => i.due).FirstOrDefault();
                if (next == null)
                {
                    return;
                }
                if (next.repeat > 0f && next.target != null)
                {
                    next.due += next.repeat;
                }
                else
                {
                    invocations.Remove(next);
                }
                if (next.target == null)
                {
                    continue;
                }
                MethodInfo method = Method(next.target, next.method);
                if (method != null && method.GetParameters().Length > 0)
                {
                    Console.WriteLine("Invoke: " + next.target.GetType().Name + "." + next.method + " takes parameters and is not called");
                }
                else
                {
                    Send(next.target, next.method);
                }
            }
        }

        private static void Remove(GameObject go)
        {
            foreach (GameObject child in scene.Where(c => ReferenceEquals(c.transform.parent, go.transform)).ToArray())
            {
                Remove(child);
            }
            go.destroyed = true;
            foreach (Component part in go.components)
            {
                part.destroyed = true;
            }
            scene.Remove(go);
        }
    }

    public static class Physics2D
    {
        // Host: a contact between two objects. Each gets OnCollisionEnter2D with the other's
        // body, or for a trigger OnTriggerEnter2D with the other's collider.
        public static void Contact(GameObject a, GameObject b, bool trigger = false)
        {
            object toA = trigger ? b.GetComponent<Collider2D>() : Hit(a, b);
            object toB = trigger ? a.GetComponent<Collider2D>() : Hit(b, a);
            string message = trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D";
            Engine.SendAll(a, message, toA);
            Engine.SendAll(b, message, toB);
        }

        private static Collision2D Hit(GameObject self, GameObject other)
        {
            Rigidbody2D mine = self.GetComponent<Rigidbody2D>();
            Rigidbody2D theirs = other.GetComponent<Rigidbody2D>();
            Vector2 still = new Vector2(0f, 0f);
            return new Collision2D
            {
                gameObject = other,
                rigidbody = theirs,
                relativeVelocity = (theirs != null ? theirs.velocity : still) - (mine != null ? mine.velocity : still)
            };
        }
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public Rigidbody2D rigidbody;
        public Vector2 relativeVelocity;

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public static class Input
    {
        internal static GameObject pressed;
        internal static bool down;
        internal static bool up;

        public static Vector3 mousePosition;

        public static bool GetMouseButtonDown(int button)
        {
            // Only the left button is modelled; buttons 1 and 2 always read false here, unlike
            // Unity.
            return button == 0 && down;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && up;
        }

        // Host: the left button goes down over an object (or over nothing) in the next frame.
        public static void Press(GameObject on)
        {
            pressed = on;
            down = true;
        }

        // Host: the left button comes up in the next frame; the pressed object gets OnMouseUp.
        public static void Release()
        {
            up = true;
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;

        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }
    }
}
