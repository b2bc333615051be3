/*
 * Reads a particle-effect colour from the entity config when the component loads and keeps it for
 * callers of GetCurrentColor.
 */
using SydaVio.Helpers;
using SydaVio.Zentevel.WorldStream.Grid;
using UnityEngine;

namespace SydaVio.Components.Nature
{

    /// <summary>
    /// Цвет для эффектов частиц
    /// Конфигурация:
    /// color - цвет, либо список цветов через | по индексу MaterialOverride
    /// </summary>
    public class ColorForFxComponent : BaseComponent
    {
        private Color currentColor;

        public Color GetCurrentColor()
        {
            return currentColor;
        }

        public override void OnLoad(SpaceStorage storage)
        {
            base.OnLoad(storage);
            MaterialOverride ovr = GetComponent<MaterialOverride>();
            string colorString = Entity.config.GetString("color", "");
            // The list form needs a '|' separator, a MaterialOverride on the same object and an
            // index other than -1; with "#ff0000|#00ff00" and index 1 the second entry is parsed,
            // otherwise the whole string is parsed as one colour.
            if (colorString.IndexOf("|") > -1 && ovr != null && ovr.GetIndex() != -1)
            {
                string[] colors = colorString.Split('|');
                ColorUtility.TryParseHtmlString(colors[ovr.GetIndex()], out currentColor);
            }
            else
            {
                ColorUtility.TryParseHtmlString(colorString, out currentColor);
            }
        }
    }
}
