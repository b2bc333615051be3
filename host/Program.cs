// The start: plays Unity's part and no more. It builds each scene the game loads from the placeholder list in
// scenes/<name>.txt, runs the frame loop, and takes the player's input from standard input, one command a line.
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
        const string Help = "commands: frames N | key CODE down|up | press CODE | mouse X Y | button N down|up | click PATH | gui LABEL | ui | quit";

        public static int Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "mainmenu");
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
            Build("persistent");
            UnityEngine.SceneManagement.SceneManager.LoadScene(firstScene);
            Engine.Step();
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
                case "click": Click(line.Substring(6).Trim()); Run(1); break;
                case "gui": GUILayout.Pressed.Add(line.Substring(4).Trim()); Run(1); break;
                case "ui": Console.Write(Texts()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine(Help); break;
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !Engine.quitRequested; i++) Engine.Step();
        }

        static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

        // A click on a named object reaches its pointer handlers, as the event system sends it in Unity.
        public static void Click(string path)
        {
            GameObject go = GameObject.Find(path);
            if (go == null) throw new ArgumentException("no active object " + path);
            foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        // The renderer's part, as text: every active Text with its path.
        public static string Texts()
        {
            var sb = new StringBuilder();
            foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                if (t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) sb.AppendLine(PathOf(t.transform) + ": " + t.text);
            }
            return sb.ToString();
        }

        static string PathOf(Transform t) { return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name; }

        // A scene file holds a line an object: "path/to/object : Type, Type, tag=Tag, inactive". Parents are made as needed.
        static void Build(string scene)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "scenes", scene + ".txt");
            if (!File.Exists(file)) { Console.WriteLine("host: no placeholder list for scene " + scene); return; }
            var made = new Dictionary<string, GameObject>();
            var later = new List<(GameObject, string[])>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string l = raw.Trim();
                if (l.Length == 0 || l.StartsWith("#")) continue;
                string[] parts = l.Split(':', 2);
                GameObject go = Make(parts[0].Trim(), made, scene == "persistent");
                string[] items = parts.Length > 1 ? parts[1].Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray() : new string[0];
                foreach (string item in items.Where(i => i.StartsWith("tag="))) go.tag = item.Substring(4);
                foreach (string item in items.Where(i => i == "inactive")) go.SetActive(false);
                later.Add((go, items.Where(i => !i.Contains('=') && i != "inactive").ToArray()));
            }
            // Components in file order, after every object exists: a start component may look the others up.
            foreach (var (go, types) in later)
            {
                foreach (string type in types) go.AddComponent(Type(type));
            }
        }

        static GameObject Make(string path, Dictionary<string, GameObject> made, bool keep)
        {
            GameObject go;
            if (made.TryGetValue(path, out go)) return go;
            int slash = path.LastIndexOf('/');
            go = new GameObject(path.Substring(slash + 1));
            if (slash > 0) go.transform.SetParent(Make(path.Substring(0, slash), made, keep).transform, false);
            else if (keep) UnityEngine.Object.DontDestroyOnLoad(go);
            made[path] = go;
            return go;
        }

        static readonly System.Reflection.Assembly[] Assemblies = { typeof(GameObject).Assembly, typeof(ConfigDatabase).Assembly, typeof(AkSoundEngine).Assembly };

        static Type Type(string name)
        {
            foreach (var a in Assemblies)
            {
                Type t = a.GetType(name) ?? a.GetTypes().FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) return t;
            }
            throw new ArgumentException("unknown component type " + name);
        }
    }
}
