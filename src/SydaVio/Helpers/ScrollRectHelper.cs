/*
 * Scrolls a ScrollRect so that a given child, or a point, sits at the centre of the scroll rect's
 * own RectTransform. Both CenterOn overloads work in that RectTransform's local space. They take
 * the offset between its centre and the wanted point and divide it by how far the content can
 * scroll on each axis. The result is subtracted from the current normalizedPosition.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SydaVio.Helpers
{
    /*
    // As of writing, ScrollRect do not includes bindings to easily scroll to a child nested inside content.
    // This class provides helper methods for this purpose.
    */
    internal class ScrollRectHelper
    {
        #region ScrollRect CenterOn methods

        /// <summary>
        /// Returns the world position of a rect's centre whatever its pivot: pivot (0, 0) on a 100
        /// by 40 rect shifts the point by (50, 20). localPosition is in the parent's space, so the
        /// target needs a parent.
        /// </summary>
        private static Vector3 GetWidgetWorldPoint(RectTransform target)
        {
            //pivot position + item size has to be included
            var pivotOffset = new Vector3(
                    (0.5f - target.pivot.x) * target.rect.size.x,
                    (0.5f - target.pivot.y) * target.rect.size.y,
                    0f);
            var localPosition = target.localPosition + pivotOffset;
            return target.parent.TransformPoint(localPosition);
        } // GetWidgetWorldPoint ()

        private static Vector3 GetWorldPointInWidget(RectTransform target, Vector3 worldPoint)
        {
            return target.InverseTransformPoint(worldPoint);
        } // GetWorldPointInWidget ()

        /// <summary>
        /// localPosition is compared directly with the scroll rect's local centre, so it must be
        /// given in that RectTransform's local space.
        /// </summary>
        public static void CenterOn(ScrollRect scrollRect, Vector2 localPosition)
        {
            var worldPoint = new Vector3(localPosition.x, localPosition.y, 0);
            var viewPortLocalPosition = GetWorldPointInWidget(scrollRect.GetComponent<RectTransform>(), GetWidgetWorldPoint(scrollRect.GetComponent<RectTransform>()));
            var childLocalPosition = viewPortLocalPosition - worldPoint;


            var result = childLocalPosition;
            result.z = 0f;
            // Axes that cannot scroll are zeroed so their normalized position is left unchanged.
            if (!scrollRect.horizontal)
            {
                result.x = 0;
            }
            if (!scrollRect.vertical)
            {
                result.y = 0f;
            }
            // The scrollable range per axis is content size minus viewport size. Content 1000 high
            // in a 200-high view gives 800, so an offset of 80 moves the normalized position by
            // 0.1.
            Vector2 normalizedPosition = new Vector2(
                    result.x / (scrollRect.content.rect.size.x - scrollRect.GetComponent<RectTransform>().rect.size.x),
                    result.y / (scrollRect.content.rect.size.y - scrollRect.GetComponent<RectTransform>().rect.size.y));
            Vector2 newNormalizedPosition = scrollRect.normalizedPosition - normalizedPosition;
            // Elastic and Clamped movement keep the result within 0..1; Unrestricted lets it go
            // past the ends.
            if (scrollRect.movementType != ScrollRect.MovementType.Unrestricted)
            {
                newNormalizedPosition.x = Mathf.Clamp01(newNormalizedPosition.x);
                newNormalizedPosition.y = Mathf.Clamp01(newNormalizedPosition.y);
            }
            scrollRect.normalizedPosition = newNormalizedPosition;
        } // CenterOn ()

        public static void CenterOn(ScrollRect scrollRect, RectTransform target)
        {
            var viewPortLocalPosition = GetWorldPointInWidget(scrollRect.GetComponent<RectTransform>(), GetWidgetWorldPoint(target));
            // Centre minus target: a target 80 units below the centre gives +80. Subtracting the
            // normalized value lowers normalizedPosition.y, scrolling toward the bottom where the
            // target is.
            var childLocalPosition = GetWorldPointInWidget(scrollRect.GetComponent<RectTransform>(), GetWidgetWorldPoint(scrollRect.GetComponent<RectTransform>())) - viewPortLocalPosition;

            var result = childLocalPosition;
            result.z = 0f;
            if (!scrollRect.horizontal)
            {
                result.x = 0;
            }
            if (!scrollRect.vertical)
            {
                result.y = 0f;
            }
            Vector2 normalizedPosition = new Vector2(
                    result.x / (scrollRect.content.rect.size.x - scrollRect.GetComponent<RectTransform>().rect.size.x),
                    result.y / (scrollRect.content.rect.size.y - scrollRect.GetComponent<RectTransform>().rect.size.y));
            Vector2 newNormalizedPosition = scrollRect.normalizedPosition - normalizedPosition;
            if (scrollRect.movementType != ScrollRect.MovementType.Unrestricted)
            {
                newNormalizedPosition.x = Mathf.Clamp01(newNormalizedPosition.x);
                newNormalizedPosition.y = Mathf.Clamp01(newNormalizedPosition.y);
            }
            scrollRect.normalizedPosition = newNormalizedPosition;
        } // CenterOn ()

        #endregion

    }
}
