using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    /// <summary>
    /// One touch, read through the mouse emulation (button 0 and mousePosition). A press starts on
    /// the frame the button goes down, holds while it stays down, and stops on the frame it comes
    /// up; a release off the screen counts as cancelled instead of a valid stop.
    /// </summary>
    public static class SingleTouchInput
    {
        public static bool hasInput()
        {
            return Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0);
        }

        public static bool hasValidStartInput()
        {
            return Input.GetMouseButtonDown(0) && IsOnScreen(Input.mousePosition);
        }

        public static bool hasValidHoldInput()
        {
            return Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0);
        }

        public static bool hasValidStopInput()
        {
            return Input.GetMouseButtonUp(0) && IsOnScreen(Input.mousePosition);
        }

        public static bool hasCancelledInput()
        {
            return Input.GetMouseButtonUp(0) && !IsOnScreen(Input.mousePosition);
        }

        public static Vector3 getInputPosition()
        {
            return Input.mousePosition;
        }

        /// <summary>
        /// True when an enabled graphic under the canvas covers the point. The canvas is a screen
        /// overlay, so a RectTransform's position is in screen pixels and its rect is relative to
        /// it; graphics without a sized rect are never hit.
        /// </summary>
        public static bool IsScreenPositionOverUIObject(GameObject canvasObject, Vector3 screenPosition)
        {
            foreach (Graphic graphic in canvasObject.GetComponentsInChildren<Graphic>())
            {
                RectTransform rectTransform = graphic.transform as RectTransform;
                if (!graphic.enabled || rectTransform == null)
                {
                    continue;
                }
                Rect rect = rectTransform.rect;
                float left = rectTransform.position.x + rect.x;
                float bottom = rectTransform.position.y + rect.y;
                if (rect.width > 0 && rect.height > 0
                    && screenPosition.x >= left && screenPosition.x <= left + rect.width
                    && screenPosition.y >= bottom && screenPosition.y <= bottom + rect.height)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsOnScreen(Vector3 position)
        {
            return position.x >= 0 && position.y >= 0 && position.x <= Screen.width && position.y <= Screen.height;
        }
    }
}
