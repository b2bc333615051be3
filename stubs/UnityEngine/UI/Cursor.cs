// Stand-in for Unity's Cursor (UnityEngine): no cursor is drawn; its state is kept.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
