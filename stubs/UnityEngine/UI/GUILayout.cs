// Stand-in for Unity's GUILayout (UnityEngine): nothing is drawn, but the texts of a GUI pass's controls are kept in
// Drawn (labels as they are, buttons as [text], toggles as [x] text). A control answers as if untouched, unless the
// host put its label in Pressed: then that Button returns true once, that Toggle flips once; text the host put in
// Typed is typed into the first text field of the next pass.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUILayout
    {
        public static readonly HashSet<string> Pressed = new HashSet<string>();
        public static readonly List<string> Drawn = new List<string>();
        public static string Typed;

        // A new GUI pass: as Unity does, GUI.changed starts false.
        internal static void BeginPass()
        {
            GUI.changed = false;
            Drawn.Clear();
        }

        private static bool Press(string text)
        {
            bool pressed = text != null && Pressed.Remove(text);
            if (pressed) GUI.changed = true;
            return pressed;
        }

        private static string Type(string text)
        {
            if (Typed == null) return text;
            text = Typed;
            Typed = null;
            GUI.changed = true;
            return text;
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) { Drawn.Add(text); }
        public static bool Button(string text, params GUILayoutOption[] options) { Drawn.Add("[" + text + "]"); return Press(text); }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            value = Press(text) ? !value : value;
            Drawn.Add((value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static string TextField(string text, params GUILayoutOption[] options) { text = Type(text); Drawn.Add("[" + text + "_]"); return text; }

        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return TextField(text); }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            return Mathf.Clamp(value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
        }

        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                if (Press(texts[i])) return i;
            }
            return selected;
        }
    }
}
