// A plain stand-in for the Unity engine, which these machines lack: objects, components and
// behaviours, with only the members that the game calls and those by which the host drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = (object)a == null || a.destroyed;
            bool bGone = (object)b == null || b.destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // Clones the object with its components; references to its own parts point at the clone's.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.tag = original.tag;
            clone.components.Clear();
            foreach (Component part in original.components)
            {
                clone.components.Add((Component)Activator.CreateInstance(part.GetType()));
            }
            for (int i = 0; i < clone.components.Count; i++)
            {
                for (Type type = original.components[i].GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = field.GetValue(original.components[i]);
                        if (ReferenceEquals(value, original))
                        {
                            value = clone;
                        }
                        else if (value is Component part && ReferenceEquals(part.gameObject, original))
                        {
                            value = clone.components[original.components.IndexOf(part)];
                        }
                        field.SetValue(clone.components[i], value);
                    }
                }
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (MonoBehaviour behaviour in clone.components.OfType<MonoBehaviour>())
            {
                Engine.Wake(behaviour);
            }
            return clone;
        }

        // Host: the components of a kind on the scene's active objects.
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            // Takes at most one component per object, the first of type T, whereas Unity returns
            // every matching component.
            return Engine.scene.Where(go => go.activeSelf).Select(go => go.GetComponent<T>()).Where(part => part != null).ToArray();
        }

        // Takes effect at the end of the frame, with the object's children.
        public static void Destroy(GameObject obj)
        {
            Engine.doomed.Add(obj);
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();

        // Host: a prefab stays out of the scene.
        public GameObject(string name, bool prefab = false)
        {
            this.name = name;
            AddComponent<Transform>();
            if (!prefab)
            {
                Engine.scene.Add(this);
            }
        }

        public bool activeSelf { get; private set; } = true;

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        /// <summary>
        /// This only sets the flag and touches no children or callbacks, whereas Unity also
        /// deactivates the object's hierarchy and calls OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T part = new T();
            part.gameObject = this;
            components.Add(part);
            return part;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.scene.Where(go => go.activeSelf && go.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake;
        internal bool started;

        /// <summary>
        /// Writes to the console, whereas Unity's print logs through Debug.Log.
        /// </summary>
        public static void print(object message)
        {
            Console.WriteLine(message);
        }

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, 0f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invocations.Add(new Engine.Invocation { target = this, method = methodName, due = Time.time + time, repeat = repeatRate });
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored and nothing adds the required component, whereas Unity adds it when
        /// the behaviour is added.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }
}
