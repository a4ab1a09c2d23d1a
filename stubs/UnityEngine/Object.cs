// Stand-in for the Unity engine: objects, components, the hierarchy and the scripts' base class.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        internal virtual bool gone { get { return destroyed; } }

        // A destroyed object equals null
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.gone, bNull = b is null || b.gone;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        // A copy with its components' values and its children, named "X(Clone)"
        public static GameObject Instantiate(GameObject original)
        {
            return original.Clone(original.name + "(Clone)");
        }

        /// <summary>
        /// The rotation is ignored in this stub, unlike Unity, which gives the copy that rotation.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            return copy;
        }

        // Takes effect at the end of the frame
        public static void Destroy(GameObject obj)
        {
            Player.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            (go is null ? ((Component)target).gameObject : go).kept = true;
        }

        public static T FindObjectOfType<T>()
        {
            foreach (GameObject go in Player.Live())
            {
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }

    public class GameObject : Object
    {
        public bool activeSelf = true;
        internal bool kept;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            SceneManager.roots.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Only the flag changes here; Unity also calls OnDisable or OnEnable on the object's
        /// scripts.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default;
        }

        // A RectTransform takes the place of the object's Transform
        public T AddComponent<T>() where T : Component, new()
        {
            // Awake waits for the next frame's Init in this stub, unlike Unity, which calls it
            // during AddComponent on an active object.
            T c = new T { gameObject = this };
            if (c is Transform)
            {
                components[0] = c;
            }
            else
            {
                components.Add(c);
            }
            return c;
        }

        internal GameObject Clone(string cloneName)
        {
            GameObject copy = new GameObject(cloneName);
            copy.activeSelf = activeSelf;
            copy.components.Clear();
            foreach (Component c in components)
            {
                copy.components.Add(c.CopyTo(copy));
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Clone(child.gameObject.name).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }
        internal override bool gone { get { return gameObject.destroyed; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component CopyTo(GameObject owner)
        {
            // Every field is copied shallowly, so a reference to a component or child of the
            // original still points at the original, unlike Unity, which copies serialized fields
            // and remaps references inside the copied hierarchy.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent;
        internal List<Transform> children = new List<Transform>();

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            return children.Find(c => c.gameObject.name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(children).GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>
        /// worldPositionStays is ignored and position is never made relative to the parent, unlike
        /// Unity, where the flag decides whether the world or local position is kept.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Detach();
            parent = p;
            if (p is null)
            {
                SceneManager.roots.Add(gameObject);
            }
            else
            {
                p.children.Add(this);
            }
        }

        // Takes the object out of its parent's children, or out of the scene's roots
        internal void Detach()
        {
            if (parent is null)
            {
                SceneManager.roots.Remove(gameObject);
            }
            else
            {
                parent.children.Remove(this);
            }
        }

        internal override Component CopyTo(GameObject owner)
        {
            Transform copy = (Transform)base.CopyTo(owner);
            copy.parent = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public void StartCoroutine(IEnumerator routine)
        {
            Player.StartCoroutine(this, routine);
        }

        // Starts the script's own method of that name
        public void StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Player.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        // Stops the ones started by that method's name
        public void StopCoroutine(string methodName)
        {
            Player.StopCoroutine(this, methodName);
        }

        public static void print(object message)
        {
            System.Console.WriteLine(message);
        }
    }
}
