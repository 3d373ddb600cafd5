/*
 * Shows or hides a CanvasGroup fully by setting alpha, raycast blocking and interactivity
 * together. It does nothing for a null or destroyed group.
 */
using UnityEngine;

namespace Assets.Scripts.com.syvefen.blackfish.utils
{
    public class CanvasGroupUtils
    {
        public static void ShowCanvasGroup(CanvasGroup canvasGroup)
        {
            // Unity's bool conversion also treats a destroyed component as false.
            if (!canvasGroup)
            {
                return;
            }
            
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;
        }
    
        public static void HideCanvasGroup(CanvasGroup canvasGroup)
        {
            if (!canvasGroup)
            {
                return;
            }
            
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = false;
        }
    }
}
