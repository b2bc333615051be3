/*
 * Shows a text label at a world or screen position and keeps it fully on screen. Show stores the
 * position and text, activates the object and calls Update at once, so the label is placed before
 * the next frame. Each Update converts a world position to screen coordinates with the main
 * camera, unless screen coordinates were given, and then pushes the label back inside the screen
 * bounds. Hide stops the per-frame placement and deactivates the object.
 */
#region

using SydaVio.Services;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace SydaVio.UI
{
    /// <summary>
    ///     Вывод подписи под курсором
    /// </summary>
    public class UIMouseUnderLabel : MonoBehaviourService
    {
        /// <summary>
        ///     Компонент с текстом
        /// </summary>
        private Text _text;

        /// <summary>
        ///     Виден ли компонент
        /// </summary>
        private bool _isVisible;

        /// <summary>
        ///     Вывод в кординатах экрана
        /// </summary>
        private bool isScreenCoord = false;

        private Vector3 _position;

        private RectTransform rectTransform;

        public void Awake()
        {
            _text = GetComponent<Text>();
            rectTransform = _text.rectTransform;
        }

        public Vector3 ConvertWorldToUI(Vector3 vec)
        {
            // WorldToScreenPoint returns pixels, with z holding the distance from the camera.
            var result = Camera.main.WorldToScreenPoint(vec);

            return result;
        }

        public void Show(float x, float y, float z, string text, bool isScreenCoord)
        {
            this._position = new Vector3(x, y, z);
            this._text.text = text;
            _isVisible = true;
            this.isScreenCoord = isScreenCoord;
            gameObject.SetActive(true);
            // Placing the label right away avoids one frame drawn at its old position.
            Update();
        }

        public void Hide()
        {
            _isVisible = false;
            gameObject.SetActive(false);
        }

        public override void Update()
        {
            if (_isVisible)
            {
                _text.transform.position = isScreenCoord ? _position : ConvertWorldToUI(_position);
                AlignRectTransformToScreen();
            }
        }

        /// <summary>
        /// Treats anchoredPosition as an offset from the screen centre, so the bounds run from
        /// -width/2 to +width/2; each edge that sticks out is shifted back by the overshoot.
        /// </summary>
        private void AlignRectTransformToScreen()
        {
            Rect selfRect = rectTransform.rect;
            selfRect.x += rectTransform.anchoredPosition.x;
            selfRect.y += rectTransform.anchoredPosition.y;
            // E.g. a 1920-pixel-wide screen gives x bounds of -960..960; a label whose xMax is
            // 1000 is moved 40 to the left.
            var rect = new Rect(-Screen.width/2f, -Screen.height/2f, Screen.width, Screen.height);
            var pos = (Vector3) rectTransform.anchoredPosition;
            if (selfRect.xMin < rect.xMin)
            {
                pos += Vector3.right*(rect.xMin - selfRect.xMin);
            }
            if (selfRect.xMax > rect.xMax)
            {
                pos += Vector3.left*(selfRect.xMax - rect.xMax);
            }
            if (selfRect.yMin < rect.yMin)
            {
                pos += Vector3.up*(rect.yMin - selfRect.yMin);
            }
            if (selfRect.yMax > rect.yMax)
            {
                pos += Vector3.down*(selfRect.yMax - rect.yMax);
            }
            rectTransform.anchoredPosition = pos;
        }
    }
}
