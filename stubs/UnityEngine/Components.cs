// A plain stand-in for the Unity engine's components and services, which these machines lack. It
// keeps what the game sets; what has no device or scene here prints what it was asked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World
    }

    // A 2D transform; a child follows its parent's moves.
    public class Transform : Component
    {
        private Vector3 place;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Transform parent;

        public Vector3 position
        {
            get { return place; }
            set
            {
                Vector3 move = value - place;
                place = value;
                foreach (GameObject go in Engine.scene)
                {
                    // Children follow only the parent's translation, not its rotation or scale,
                    // unlike Unity; RotateAround moves children without turning them.
                    if (ReferenceEquals(go.transform.parent, this))
                    {
                        go.transform.position += move;
                    }
                }
            }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }

        public Vector3 up
        {
            get
            {
                float radians = rotation.eulerAngles.z / Mathf.Rad2Deg;
                return new Vector3(-MathF.Sin(radians), MathF.Cos(radians), 0f);
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            // Only axis.z counts, so an axis in the x-y plane gives no turn here, unlike Unity,
            // which rotates about any axis.
            float radians = angle * axis.z / Mathf.Rad2Deg;
            Vector3 arm = position - point;
            position = point + new Vector3(arm.x * MathF.Cos(radians) - arm.y * MathF.Sin(radians), arm.x * MathF.Sin(radians) + arm.y * MathF.Cos(radians), arm.z);
            rotation = Quaternion.Euler(eulerAngles + new Vector3(0f, 0f, angle * axis.z));
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += translation;
        }
    }

    // Moves its object by its velocity every frame; no gravity and no collision detection.
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public bool isKinematic;
    }

    public class Collider2D : Component
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    // An orthographic camera over a 1920 x 1080 screen.
    public class Camera : Component
    {
        public float orthographicSize = 5f;
        private const float width = 1920f;
        private const float height = 1080f;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    return go.GetComponent<Camera>();
                }
                return null;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = 2f * orthographicSize / height;
            Vector3 centre = transform.position;
            // The result keeps the camera's z and ignores position.z, whereas Unity treats
            // position.z as the distance in front of the camera.
            return new Vector3(centre.x + (position.x - width / 2f) * unit, centre.y + (position.y - height / 2f) * unit, centre.z);
        }

        // Host: where a world point stands on the screen, to put the mouse over it.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float unit = 2f * orthographicSize / height;
            Vector3 centre = transform.position;
            // z comes out as 0 here; Unity gives the point's depth in front of the camera.
            return new Vector3((position.x - centre.x) / unit + width / 2f, (position.y - centre.y) / unit + height / 2f, 0f);
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    // Keeps its points; nothing is drawn.
    public class LineRenderer : Component
    {
        private Vector3[] points = new Vector3[0];

        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return points[index];
        }
    }

    // Keeps its parameters; nothing is animated.
    public class Animator : Component
    {
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            return bools.TryGetValue(name, out bool value) && value;
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            Console.WriteLine("[sound] " + clip?.name + " at " + position);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory for this run only; Unity saves PlayerPrefs between runs.
        /// </summary>
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string key)
        {
            return strings.TryGetValue(key, out string value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            strings[key] = value;
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            Console.WriteLine("[application] quit");
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[application] open " + url);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Console.WriteLine("[scene] load " + sceneBuildIndex);
        }
    }
}
