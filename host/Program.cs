// The start: plays Unity's part and no more. It builds each scene the game loads from the placeholder list in
// scenes/<name>.txt (and the parts of the art from scenes/prefabs.txt), runs the frame loop, and takes the player's
// input from standard input, one command a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SydaVio.Host
{
    public static class Program
    {
        const string Help = "commands: frames N | key CODE down|up | press CODE | mouse X Y | button N down|up | pad CONTROL down|up|VALUE | click PATH | gui LABEL | type TEXT | ui | tree | quit";

        public static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--editor") Editor(args.Length > 1 ? args[1] : null);
            Start(args.Length > 0 && args[0] != "--editor" ? args[0] : "mainmenu");
            Console.WriteLine(Help);
            string line;
            while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
            {
                try { Execute(line.Trim()); }
                catch (Exception e) { Console.WriteLine("host: " + e.Message); }
            }
            Console.WriteLine("host: errors " + Engine.errorCount + ", exceptions " + Engine.exceptionCount);
            return Engine.exceptionCount == 0 ? 0 : 1;
        }

        // Builds the persistent roots and loads the first scene, as Unity does when the player starts the game.
        public static void Start(string firstScene)
        {
            Engine.sceneRequested += Build;
            Engine.prefabMade += BuildPrefab;
            Build("persistent");
            UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
            Engine.Step();
        }

        // The game as the Unity editor plays it: Application.isEditor (the console, the config self-test), and the
        // room file the editor's room tool opens from the main menu (GameFacadeSingleton.PreloadPOI), if any.
        public static void Editor(string room)
        {
            Application.isEditor = true;
            GameFacadeSingleton.PreloadPOI = room;
        }

        public static void Execute(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#")) return;
            switch (w[0])
            {
                case "frames": Run(w.Length > 1 ? int.Parse(w[1]) : 1); break;
                case "key": Input.SetKey(Key(w[1]), w.Length < 3 || w[2] == "down"); Run(1); break;
                case "press": Input.SetKey(Key(w[1]), true); Run(1); Input.SetKey(Key(w[1]), false); Run(1); break;
                case "mouse": Input.mousePosition = new Vector3(float.Parse(w[1]), float.Parse(w[2]), 0f); Run(1); break;
                case "button": Input.SetMouseButton(int.Parse(w[1]), w.Length < 3 || w[2] == "down"); Run(1); break;
                case "pad": Pad(w[1], w.Length < 3 ? "down" : w[2]); Run(1); break;
                case "click": Click(line.Substring(6).Trim()); Run(1); break;
                case "gui": GUILayout.Pressed.Add(line.Substring(4).Trim()); Run(1); break;
                case "type": GUILayout.Typed = line.Substring(4).Trim(); Run(1); break;
                case "ui": Console.Write(Texts()); break;
                case "tree": Console.Write(Tree()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine(Help); break;
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !Engine.quitRequested; i++) Engine.Step();
        }

        // A control of the one gamepad: "down" (1), "up" (0) or a stick's value (-1..1).
        static void Pad(string control, string value)
        {
            float v = value == "down" ? 1f : value == "up" ? 0f : float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            InControl.InputManager.SetControl((InControl.InputControlType)Enum.Parse(typeof(InControl.InputControlType), control, true), v);
        }

        static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

        // A click on a named object, as the player makes it: the pointer moves to the object's middle, the left button
        // goes down for a frame, and the event system sends the click to the object's pointer handlers.
        public static void Click(string path)
        {
            GameObject go = GameObject.Find(path);
            if (go == null) throw new ArgumentException("no active object " + path);
            if (go.transform is RectTransform rt)
            {
                Rect r = rt.rect;
                Input.mousePosition = rt.TransformPoint(new Vector3(r.x + r.width / 2f, r.y + r.height / 2f, 0f));
            }
            Input.SetMouseButton(0, true);
            foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(EventSystem.current));
            Run(1);
            Input.SetMouseButton(0, false);
        }

        // The renderer's part, as text: every active Text with its path, unless a CanvasGroup over it is see-through,
        // and the controls of the last GUI pass.
        public static string Texts()
        {
            var sb = new StringBuilder();
            foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text) && Shown(t.transform)) sb.AppendLine(PathOf(t.transform) + ": " + t.text);
            }
            foreach (string s in GUILayout.Drawn) sb.AppendLine("gui: " + s);
            return sb.ToString();
        }

        static bool Shown(Transform t)
        {
            return t == null || (!(t.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha <= 0f) && Shown(t.parent));
        }

        // Every active object with its components.
        public static string Tree()
        {
            var sb = new StringBuilder();
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                sb.AppendLine(PathOf(t) + " : " + string.Join(", ", t.GetComponents<Component>().Select(c => c.GetType().Name)));
            }
            return sb.ToString();
        }

        static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

        // A scene file holds a line an object: "path/to/object : Type, Type, tag=Tag, layer=Layer, Type.member=value, inactive".
        // Parents are made as needed; a member value is what Unity's inspector would hold (a field or property).
        // "name#2" is a second sibling called "name"; "slot{1-3}" stands for the lines with slot1, slot2 and slot3.
        static void Build(string scene)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "scenes", scene + ".txt");
            if (!File.Exists(file)) { Console.WriteLine("host: no placeholder list for scene " + scene); return; }
            Build(File.ReadAllLines(file), new Dictionary<string, GameObject>(), scene == "persistent");
        }

        // The parts of a prefab placeholder: the lines of scenes/prefabs.txt under the prefab's name.
        static void BuildPrefab(string path, GameObject prefab)
        {
            prefabLines = prefabLines ?? File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "scenes", "prefabs.txt"));
            var lines = prefabLines.Where(l => l.Split(':')[0].Trim() == prefab.name || l.StartsWith(prefab.name + "/")).ToArray();
            if (lines.Length > 0) Build(lines, new Dictionary<string, GameObject> { [prefab.name] = prefab }, false);
        }

        static string[] prefabLines;

        static void Build(IEnumerable<string> lines, Dictionary<string, GameObject> made, bool keep)
        {
            var later = new List<(GameObject, string[])>();
            foreach (string raw in lines.SelectMany(Expand))
            {
                string l = raw.Trim();
                if (l.Length == 0 || l.StartsWith("#")) continue;
                string[] parts = l.Split(':', 2);
                GameObject go = Make(parts[0].Trim(), made, keep);
                string[] items = parts.Length > 1 ? parts[1].Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray() : new string[0];
                foreach (string item in items.Where(i => i.StartsWith("tag="))) go.tag = item.Substring(4);
                foreach (string item in items.Where(i => i.StartsWith("layer="))) go.layer = LayerMask.NameToLayer(item.Substring(6));
                foreach (string item in items.Where(i => i == "inactive")) go.SetActive(false);
                later.Add((go, items.Where(i => !i.StartsWith("tag=") && !i.StartsWith("layer=") && i != "inactive").ToArray()));
            }
            // Components and values in file order, after every object exists: a start component may look the others up.
            foreach (var (go, items) in later)
            {
                foreach (string item in items)
                {
                    if (item.Contains('=')) Set(go, item, made); else go.AddComponent(Type(item));
                }
            }
        }

        static IEnumerable<string> Expand(string line)
        {
            var m = System.Text.RegularExpressions.Regex.Match(line, @"\{(\d+)-(\d+)\}");
            if (!m.Success) return new[] { line };
            int from = int.Parse(m.Groups[1].Value), to = int.Parse(m.Groups[2].Value);
            return Enumerable.Range(from, to - from + 1).SelectMany(i => Expand(line.Substring(0, m.Index) + i + line.Substring(m.Index + m.Length)));
        }

        // A member value (or a set-up method's words): a number, text, enum, "x y" vector, the path of an object of this scene
        // (or of a component of it), a material's shader name, or the type of a blank asset.
        static void Set(GameObject go, string item, Dictionary<string, GameObject> made)
        {
            string[] kv = item.Split('=', 2);
            int dot = kv[0].LastIndexOf('.');
            Component c = go.GetComponent(Type(kv[0].Substring(0, dot)));
            string member = kv[0].Substring(dot + 1);
            var field = c.GetType().GetField(member);
            var prop = c.GetType().GetProperty(member);
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (field == null && prop == null)
            {
                // A set-up method of the component (Animator.AddState=Attack punch): called with the words of the value.
                string[] words = kv[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var method = c.GetType().GetMethods().First(m => m.Name == member && m.GetParameters().Length >= words.Length);
                method.Invoke(c, method.GetParameters().Select((p, i) => i < words.Length ? Convert.ChangeType(words[i], p.ParameterType, inv) : p.DefaultValue).ToArray());
                return;
            }
            Type t = field != null ? field.FieldType : prop.PropertyType;
            if (typeof(UnityEngine.Events.UnityEvent).IsAssignableFrom(t))
            {
                // A persistent listener as the inspector holds it (Button.onClick=path Component.Method), found at the call.
                string[] target = kv[1].Split(' ', '.');
                GameObject o = made[target[0]];
                ((UnityEngine.Events.UnityEvent)(field != null ? field.GetValue(c) : prop.GetValue(c))).AddListener(() =>
                {
                    Component tc = o.GetComponent(Type(target[1]));
                    tc.GetType().GetMethod(target[2]).Invoke(tc, null);
                });
                return;
            }
            float[] v = kv[1].Split(' ').Select(x => float.TryParse(x, System.Globalization.NumberStyles.Float, inv, out float f) ? f : 0f).ToArray();
            object value = t == typeof(GameObject) ? made[kv[1]]
                : typeof(Component).IsAssignableFrom(t) && made.ContainsKey(kv[1]) ? made[kv[1]].GetComponent(t)
                : t == typeof(Material) ? new Material(Shader.Find(kv[1]))
                : typeof(UnityEngine.Object).IsAssignableFrom(t) ? Activator.CreateInstance(Type(kv[1]))
                : t.IsEnum ? Enum.Parse(t, kv[1])
                : t == typeof(Vector2) ? new Vector2(v[0], v[1])
                : t == typeof(Vector3) ? new Vector3(v[0], v[1], v[2])
                : Convert.ChangeType(kv[1], t, inv);
            if (field != null) field.SetValue(c, value); else prop.SetValue(c, value);
        }

        static GameObject Make(string path, Dictionary<string, GameObject> made, bool keep)
        {
            GameObject go;
            if (made.TryGetValue(path, out go)) return go;
            int slash = path.LastIndexOf('/');
            string name = path.Substring(slash + 1);
            go = new GameObject(name.Split('#')[0]);
            if (slash > 0) go.transform.SetParent(Make(path.Substring(0, slash), made, keep).transform, false);
            else if (keep) UnityEngine.Object.DontDestroyOnLoad(go);
            made[path] = go;
            return go;
        }

        static readonly System.Reflection.Assembly[] Assemblies = { typeof(GameObject).Assembly, typeof(ConfigDatabase).Assembly, typeof(AkSoundEngine).Assembly };

        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        static Type Type(string name)
        {
            if (Types.TryGetValue(name, out Type found)) return found;
            foreach (var a in Assemblies)
            {
                Type t = a.GetType(name) ?? a.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) return Types[name] = t;
            }
            throw new ArgumentException("unknown component type " + name);
        }
    }
}
