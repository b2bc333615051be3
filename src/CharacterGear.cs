using System.Collections.Generic;
using UnityEngine;

// The mech selection wheel (PlayerManager): one place per hero/mech slot around the screen centre, as the
// gamepad stick picks them (right 1, bottom 0, left 3, top 2); with the mouse, the cursor's side of the
// centre picks. Hiding it hands the chosen slot to the final callback.
public class CharacterGear
{
    public delegate void FinalSelectionCallback(int idx);

    public class Slot
    {
        public string iconLeft;
        public string iconTop;
        public string iconBottom;
        public string body;
        public bool available;
    }

    public readonly List<Slot> slots = new List<Slot>();
    public bool visible;
    public int selected = -1;

    private FinalSelectionCallback finalCallback;

    public void SetupFinalCallback(FinalSelectionCallback callback)
    {
        finalCallback = callback;
    }

    public void SetupSlot(int idx, string iconLeft, string iconTop, string iconBottom, bool available, string body = null)
    {
        // Pads the list with empty slots so slots can be set in any order.
        while (slots.Count <= idx)
        {
            slots.Add(new Slot());
        }
        slots[idx] = new Slot { iconLeft = iconLeft, iconTop = iconTop, iconBottom = iconBottom, body = body, available = available };
    }

    public void Show(int current)
    {
        visible = true;
        selected = current;
    }

    public void UpdateSelected(int idx)
    {
        selected = idx;
    }

    // Called each frame while the wheel is open: with the mouse, the slot on the cursor's side is selected.
    public void ToggleMouseInput(bool mouse)
    {
        Vector3 d = Input.mousePosition - new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        // Within 5% of the screen height from the centre the selection is kept; at 1080 pixels
        // that is 54.
        if (!mouse || !visible || d.magnitude < Screen.height * 0.05f)
        {
            return;
        }
        float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        if (angle < 0f)
        {
            angle += 360f;
        }
        // Quarters around the right-pointing axis, counter-clockwise: right 1, top 2, left 3,
        // bottom 0; exactly 45° still picks right.
        int slot = (angle > 315f || angle <= 45f) ? 1 : angle > 225f ? 0 : angle > 135f ? 3 : 2;
        // A slot with no icon at all cannot be picked.
        if (slot < slots.Count && !string.IsNullOrEmpty(slots[slot].iconLeft + slots[slot].iconTop + slots[slot].iconBottom))
        {
            selected = slot;
        }
    }

    // `select` false closes the wheel without choosing; the wheel has no fade of its own, so `animate` changes nothing.
    public void Hide(bool select = true, bool animate = true)
    {
        // Hiding twice reports the choice only once.
        if (!visible)
        {
            return;
        }
        visible = false;
        // Nothing is reported while no slot is selected (-1).
        if (select && selected >= 0 && finalCallback != null)
        {
            finalCallback(selected);
        }
    }
}
