/*
 * Switches between the system mouse cursor and an on-screen Image that serves as the cursor when a
 * gamepad is the input device. All state is static: a flag telling whether the spell cursor is
 * active, and an Image that is found or created lazily. While the cursor is active,
 * ChangeCursorPositionUpdate moves the Image from look input on each call; otherwise it hides the
 * Image by setting its alpha to zero.
 */
using UnityEngine;
using SydaVio.Core;
using SydaVio.Main.Helpers;
using UnityEngine.UI;

public static class SpellCursor
{
    private static bool spellCursorActive = false;
    private static float PadCursorSpeed = 18;
    private static Image PadCursor = null;
    
    public static void Show()
    {
    }

    public static bool SpellCursorActive()
    {
        return spellCursorActive;
    }

    public static void Hide()
    {
        // In gamepad mode, the system cursor is hidden and the Image made transparent. With a
        // mouse, the system cursor is shown with its default image.
        if (GameController.instance.inputService.IsGamepad())
        {
            Cursor.visible = false;
            CheckPadCursor();
            PadCursor.color = new Color(1, 1, 1, 0);
        }
        else
        {
            Cursor.visible = true;

            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
        spellCursorActive = false;
    }

    /// <summary>
    /// Returns the mouse position in screen pixels, or the Image's position in gamepad mode, or
    /// zero if the Image was never found or created.
    /// </summary>
    public static Vector3 GetSpellCursorPosition()
    {
        if (!GameController.instance.inputService.IsGamepad()) return Input.mousePosition;

        if (PadCursor != null) return PadCursor.transform.position;
        return Vector3.zero;
    }

    /// <summary>
    /// Reuses a GameObject named SpellCursor if it has an Image. Otherwise it creates a 20 by 20
    /// Image at the local origin of the Canvas under the UI object.
    /// </summary>
    public static void CheckPadCursor()
    {
        if (PadCursor == null)
        {
            GameObject SpellCursorObject = GameObject.Find("SpellCursor");
            if (SpellCursorObject != null) PadCursor = SpellCursorObject.GetComponent<Image>();
            if (PadCursor == null)
            {
                GameObject Canvas = GameObject.Find("UI").transform.FindChild("Canvas").gameObject;
                GameObject go = new GameObject("SpellCursor");

                PadCursor = go.AddComponent<Image>();

                PadCursor.transform.parent = Canvas.transform;
                PadCursor.rectTransform.sizeDelta = new Vector2(20,20);
                PadCursor.transform.localPosition = Vector3.zero;
            }
        }
    }

    public static void ChangeCursorPositionUpdate()
    {
        if (GameController.instance.inputService.IsGamepad())
        {
            // если курсор видим - то убираем его (фигня вообще фиксится)
            if (Cursor.visible && !MegaConsole.IsVisible()) Cursor.visible = false;
            // если вызвана консоль - врубаем курсор
            if (MegaConsole.IsVisible()) Cursor.visible = true;
            
            if (spellCursorActive)
            {
                PadCursor.color = new Color(1, 1, 1, 1);
                // Look input is scaled by 18, and its z component drives the vertical screen axis.
                // Each axis is clamped between 0 and the screen size minus 20: at x = 5, an input
                // of -0.5 gives -4, which is clamped to 0.
                Vector3 vec = GameController.instance.inputService.GetLookValue() * PadCursorSpeed;
                CheckPadCursor();
                float xPos = PadCursor.transform.position.x + vec.x;
                float yPos = PadCursor.transform.position.y + vec.z;
                xPos = xPos > 0 ? xPos : 0;
                yPos = yPos > 0 ? yPos : 0;
                xPos = xPos < Screen.width  -20 ? xPos : Screen.width - 20;
                yPos = yPos < Screen.height -20 ? yPos : Screen.height - 20;
                PadCursor.transform.position = new Vector3(xPos, yPos, PadCursor.transform.position.z);
            }
            else
            {
                CheckPadCursor();
                PadCursor.color = new Color(1, 1, 1, 0);
            }
        }
        else
        {
            Cursor.visible = true;
        }
    }
}
