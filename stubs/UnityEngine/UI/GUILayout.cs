// Stand-in for Unity's GUILayout (UnityEngine): nothing is drawn. A control answers as if untouched, unless the host
// put its label in Pressed: then that Button returns true once, that Toggle flips once.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUILayout
    {
        public static readonly HashSet<string> Pressed = new HashSet<string>();

        private static bool Press(string text)
        {
            bool pressed = text != null && Pressed.Remove(text);
            if (pressed) GUI.changed = true;
            return pressed;
        }

        public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void Space(float pixels) { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return Press(text); }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Press(text) ? !value : value; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return text; }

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
