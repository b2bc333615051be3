/*
 * One dialogue answer row in the UI: Awake loads its on and off icons and finds its text and point
 * children, and SetSelected switches icon, colours and text outline together to mark the row
 * selected or not.
 */
using SydaVio.Core;
using UnityEngine;
using UnityEngine.UI;

public class DialogueAnswer : MonoBehaviour
{
    public Outline outline;
    public Text text;
    public Image image;

    public Color inactiveColor = Color.grey;
    public Color activeColor = Color.white;

    public bool selected = false;

    private Sprite selectedSprite;
    private Sprite unselectedSprite;

    public SydaVio.DialogueSystem.DialogueTransition target;

    public void Awake()
    {
        selectedSprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite("data/textures/icons/dialog/on.png");
        unselectedSprite = GameController.instance.gameFacadeInstance.textureDatabase.GetSprite("data/textures/icons/dialog/off.png");

        text = transform.Find("text").GetComponent<Text>();
        outline = text.GetComponent<Outline>();
        image = transform.Find("point").GetComponent<Image>();
    }

    public void SetSelected(bool flag)
    {
        if (flag)
        {
            // Makes dialog active
            image.sprite = selectedSprite;

            text.color = Color.white;
            image.color = Color.white;
        }
        else
        {
            // Makes dialog inactive
            image.sprite = unselectedSprite;

            // Alpha 0 hides the point icon entirely while unselected; the text dims to light grey
            // and the outline turns off through the shared flag below.
            image.color = new Color(0, 0, 0, 0);
            text.color = new Color(0.8f, 0.8f, 0.8f, 1);
        }
        outline.enabled = flag;
    }

}
