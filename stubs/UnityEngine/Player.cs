// Stand-in for the Unity engine: the frame loop, and a console that stands in for the screen and
// touch input (tap, type, key, wait).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        // A power of two, so that frames add up to whole waits exactly
        public static float frameTime = 1f / 64;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public string name;
            public float until;
        }

        static List<Routine> routines = new List<Routine>();
        internal static List<GameObject> pendingDestroy = new List<GameObject>();

        // Starts afresh with scene 0, as a new run of the game does
        public static void Boot()
        {
            foreach (GameObject go in SceneManager.roots.ToArray())
            {
                Kill(go);
            }
            routines.Clear();
            pendingDestroy.Clear();
            Time.time = Time.unscaledTime = 0;
            Time.timeScale = 1;
            Load(0);
            Frame();
        }

        static void Load(int index)
        {
            SceneManager.pending = -1;
            foreach (GameObject go in SceneManager.roots.ToArray())
            {
                if (!go.kept)
                {
                    Kill(go);
                }
            }
            SceneManager.activeScene = SceneManager.scenes[index].name;
            SceneManager.scenes[index].build();
        }

        static void Kill(GameObject go)
        {
            // No OnDestroy or OnDisable is called on the object's scripts, unlike Unity.
            go.destroyed = true;
            go.transform.Detach();
            foreach (Transform child in go.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
        }

        // The active objects, in hierarchy order, less those being destroyed
        internal static List<GameObject> Live()
        {
            List<GameObject> live = new List<GameObject>();
            foreach (GameObject go in SceneManager.roots.ToArray())
            {
                Collect(go, live);
            }
            return live;
        }

        static void Collect(GameObject go, List<GameObject> live)
        {
            if (!go.activeSelf || pendingDestroy.Contains(go))
            {
                return;
            }
            live.Add(go);
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, live);
            }
        }

        static List<MonoBehaviour> Scripts()
        {
            return Live().SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
        }

        static object Call(MonoBehaviour script, string message)
        {
            MethodInfo method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, System.Type.EmptyTypes);
            return method?.Invoke(script, null);
        }

        // Awake for every new script, then Start for every one not yet started
        static void Init()
        {
            foreach (MonoBehaviour script in Scripts().Where(s => !s.awoken))
            {
                script.awoken = true;
                Call(script, "Awake");
            }
            foreach (MonoBehaviour script in Scripts().Where(s => !s.started))
            {
                script.started = true;
                if (Call(script, "Start") is IEnumerator routine)
                {
                    script.StartCoroutine(routine);
                }
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body, string name = null)
        {
            Routine routine = new Routine { owner = owner, body = body, name = name };
            routines.Add(routine);
            Step(routine);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string name)
        {
            routines.RemoveAll(routine => routine.owner == owner && routine.name == name);
        }

        static void Step(Routine routine)
        {
            // Only WaitForSeconds delays a routine; any other yielded value, a nested IEnumerator
            // included, just resumes it next frame, since until is already past, unlike Unity,
            // which runs a yielded IEnumerator and waits for it to end.
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
            }
            else if (routine.body.Current is WaitForSeconds wait)
            {
                routine.until = Time.time + wait.seconds;
            }
        }

        public static void Frame()
        {
            // Each frame advances game time by a fixed frameTime, whatever real time passes,
            // unlike Unity, where deltaTime follows each frame's measured length.
            Time.deltaTime = frameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += frameTime;
            Init();
            List<MonoBehaviour> scripts = Scripts();
            foreach (MonoBehaviour script in scripts)
            {
                Call(script, "Update");
            }
            foreach (Routine routine in routines.ToArray())
            {
                // A routine whose owner is inactive is held and resumes when the object is active
                // again, unlike Unity, which stops every coroutine of a deactivated object.
                if (routine.owner.gone)
                {
                    routines.Remove(routine);
                }
                else if (scripts.Contains(routine.owner) && Time.time >= routine.until)
                {
                    Step(routine);
                }
            }
            foreach (GameObject go in pendingDestroy.ToArray())
            {
                Kill(go);
            }
            pendingDestroy.Clear();
            // The new scene's first frame runs at once
            if (SceneManager.pending >= 0)
            {
                Load(SceneManager.pending);
                Frame();
            }
        }

        // The active objects of that name, in hierarchy order
        public static List<GameObject> Find(string name)
        {
            return Live().FindAll(go => go.name == name);
        }

        static GameObject Pick(string name, int n)
        {
            List<GameObject> found = Find(name);
            if (n < 0 || n >= found.Count)
            {
                throw new ArgumentException("no active object " + name + " " + n);
            }
            return found[n];
        }

        // A tap on the n-th active object of that name: a button is clicked, a toggle switched
        // (one that is on in a group stays on)
        public static void Tap(string name, int n)
        {
            GameObject go = Pick(name, n);
            Toggle toggle = go.GetComponent<Toggle>();
            Button button = go.GetComponent<Button>();
            if (toggle != null)
            {
                toggle.isOn = !toggle.isOn || toggle.group != null;
            }
            else if (button != null)
            {
                button.onClick.Invoke();
            }
            else
            {
                throw new ArgumentException(name + " is neither a button nor a toggle");
            }
            Frame();
        }

        // Typing into a text field: its text becomes the given one
        public static void Type(string name, string text)
        {
            Text field = Pick(name, 0).GetComponent<Text>();
            if (field == null)
            {
                throw new ArgumentException(name + " is not a text field");
            }
            field.text = text;
            Frame();
        }

        // A key held for one frame
        public static void Key(KeyCode key)
        {
            Input.held = key;
            Frame();
            Input.held = KeyCode.None;
        }

        public static void Wait(double seconds)
        {
            for (int i = 0; i < Math.Ceiling(seconds / frameTime); i++)
            {
                Frame();
            }
        }

        // The scene's name, then each active object that shows a text, a slider, a toggle or a button
        public static string Show()
        {
            StringBuilder screen = new StringBuilder("[" + SceneManager.activeScene + "]\n");
            Dictionary<string, int> seen = new Dictionary<string, int>();
            foreach (GameObject go in Live())
            {
                seen.TryGetValue(go.name, out int n);
                seen[go.name] = n + 1;
                List<string> shown = new List<string>();
                Text text = go.GetComponent<Text>();
                Slider slider = go.GetComponent<Slider>();
                Toggle toggle = go.GetComponent<Toggle>();
                Image image = go.GetComponent<Image>();
                if (text != null)
                {
                    shown.Add(text.text);
                }
                if (slider != null)
                {
                    shown.Add(slider.value.ToString("0.00", CultureInfo.InvariantCulture) + " / " + slider.maxValue);
                }
                if (toggle != null)
                {
                    shown.Add(toggle.isOn ? "on" : "off");
                }
                if (go.GetComponent<Button>() != null)
                {
                    shown.Add(image == null ? "button" : "button #" + Hex(image.color.r) + Hex(image.color.g) + Hex(image.color.b));
                }
                if (shown.Count > 0)
                {
                    screen.Append(go.name + (n > 0 ? " " + n : "") + ": " + string.Join(" ", shown) + "\n");
                }
            }
            return screen.ToString();
        }

        static string Hex(float channel)
        {
            return ((int)Math.Round(Math.Clamp(channel, 0, 1) * 255)).ToString("X2");
        }

        // Reads commands until standard input ends, and prints the screen after each
        public static void Run()
        {
            Console.Write(Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 3);
                try
                {
                    switch (words[0])
                    {
                        case "":
                            continue;
                        case "tap":
                            Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 0);
                            break;
                        case "type":
                            Type(words[1], words.Length > 2 ? words[2] : "");
                            break;
                        case "key":
                            Key(Enum.Parse<KeyCode>(words[1]));
                            break;
                        case "wait":
                            Wait(double.Parse(words[1], CultureInfo.InvariantCulture));
                            break;
                        default:
                            throw new FormatException();
                    }
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                    continue;
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("commands: tap NAME [N], type NAME TEXT, key P|R, wait SECONDS");
                    continue;
                }
                Console.Write(Show());
            }
        }
    }
}
