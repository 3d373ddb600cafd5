/*
 * Keeps the chat view pinned to the bottom while the user is near it, and pulls it there on
 * request. Each frame, when no drag is active and the normalized position (1 top, 0 bottom) is at
 * or below a threshold, the position eases 30% toward the target 0. Outside that zone it eases
 * only while a forced scroll is pending. OnDrag and DragEnd are called from EventTrigger events.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ChatScrollRectController : MonoBehaviour
{
    private ScrollRect _scrollRect;
    private RectTransform _scrollRectRectTransform;

    private readonly float _normalizedTarget;
    private bool _userIsDragging;
    private bool _forceScroll;

    private float _normalizedAutoScrollThreshold = 1f;
    private readonly float _wantedThresholdPercentage = 0.3f;

    private void Start()
    {
        _scrollRect = GetComponent<ScrollRect>();
        _scrollRectRectTransform = GetComponent<RectTransform>();
    }

    private void CalculateNewAutoScrollThreshold()
    {
        // Viewport height over content height; at 0.69 or above the threshold is left unchanged.
        // For example, 200 / 1000 = 0.2 gives a threshold of 0.3 × 0.2 = 0.06, so auto-scroll
        // resumes only within the bottom 6%.
        float trueMinimumThreshold = _scrollRectRectTransform.rect.height/_scrollRect.content.rect.height;

        if (trueMinimumThreshold < 0.69f)
        {
            _normalizedAutoScrollThreshold = _wantedThresholdPercentage*trueMinimumThreshold;
        }
    }

    private void Update()
    {
        
        float currentPosition = _scrollRect.verticalNormalizedPosition;
        if (!_userIsDragging && currentPosition <= _normalizedAutoScrollThreshold)
        {
            _scrollRect.verticalNormalizedPosition = Mathf.Lerp(currentPosition, _normalizedTarget, 0.3f);
            // Reaching the auto-scroll zone ends a pending forced scroll.
            _forceScroll = false;
        }
        else if(_forceScroll)
        {
            _scrollRect.verticalNormalizedPosition = Mathf.Lerp(currentPosition, _normalizedTarget, 0.3f);
        }
    }

    #region EventTrigger functions

    public void OnDrag()
    {
        _userIsDragging = true;
    }

    public void DragEnd()
    {
        _userIsDragging = false;
        CalculateNewAutoScrollThreshold();
    }

    #endregion

    public void ForceScrollToBottom()
    {
        _forceScroll = true;
        CalculateNewAutoScrollThreshold();
    }
}
