/*
 * Moves this object along the x axis so a horizontal list of evenly spaced elements scrolls under
 * touch, with element i resting at x = -i × the element distance. Each frame Update first reads
 * touch input, which sets a clamped glide speed while dragging, and then either applies that
 * decaying speed or runs a timed lerp toward a snap target. When the glide slows below a
 * threshold, or a short tap is released, SetStopAtShipIndexState picks the target and starts the
 * snap. Callbacks report the chosen index at the start and at the end of each snap.
 */
namespace Assets.Scripts.com.syvefen.blackfish.ui
{
    using UnityEngine;
    using Assets.Scripts.com.syvefen.blackfish.utils;
    using System;

    public class HorizontalListScrollController : MonoBehaviour
    {
        /// <summary>
        /// Screen position where the current touch began; on release it is compared with the
        /// release position to tell a tap from a drag.
        /// </summary>
        private Vector3 _startTouchPosition;
        /// <summary>
        /// Position from the previous hold frame; each hold frame's speed comes from the x change
        /// since then.
        /// </summary>
        private Vector3 _lastTouchPosition;
        /// <summary>
        /// Snap state: SetStopAtShipIndexState records the start position, the target and
        /// Time.time, and GoToTargetPosition interpolates between them over _snapToTime seconds.
        /// </summary>
        private Vector3 _snapToTargetPosition;
        private Vector3 _snapToStartPosition;
        private float _snapToStarTime;
        private bool _doScrollToTargetPosition;
        /// <summary>
        /// World units moved along x per frame while gliding; a positive value moves toward x above
        /// 0, that is toward lower indices.
        /// </summary>
        private float _scrollSpeed;
        private bool _scrollWithSpeed;
        /// <summary>
        /// Set only by a touch that began off the UI and cleared on its release; the slow-speed
        /// snap waits while it is true.
        /// </summary>
        private bool _isTouching;
        private float _snapToTime = 0.4f;
        /// <summary>
        /// Spacing in world units between neighbouring elements; with the default of 2, element 3
        /// rests at x = -6.
        /// </summary>
        private float _listElementDistance = 2f;
        /// <summary>
        /// Read once when the component is created, so a later change of screen width does not
        /// alter drag speed. At 960 pixels wide the ratio is 2.
        /// </summary>
        private readonly float _widthRatio = (1920f / Screen.width);
        private readonly float _sensitivity = 0.4f;
        public bool IsInteractable;
        private int _totalNumberOfElements;
        [SerializeField]
        private string _soundToPlay;
        private const float MaxScrollSpeed = 1.2f;
        private const float MinScrollSpeed = 0.02f;
        /// <summary>
        /// Per-frame multiplier on the glide speed: after 10 frames a speed of 1 has fallen to
        /// about 0.6.
        /// </summary>
        private const float ScrollDecceleration = 0.95f;
        /// <summary>
        /// Applied on top of the 0.95 while outside the list, so the speed keeps 0.285 of its value
        /// on each such frame.
        /// </summary>
        private const float OutOfBoundsScrollDecceleration = 0.3f;

        private bool _playedSoundWhenStoppingCamera = true;
        public Action<int> OnSetStopAtPositionState;
        public Action<int> OnEndOfScroll;
        public Action OnStartedScroll;

        /// <summary>
        /// Lets the first LookAtShipAtIndex call that has a sound set go by without playing it.
        /// </summary>
        private bool skipFirstSound = true;

        private GameObject _canvasObject;

        public void SetSnapToTime(float value)
        {
            _snapToTime = value;
        }

        public void SetListElementDistance(float value)
        {
            _listElementDistance = value;
        }

        public void SetTotalNumberOfElements(int value)
        {
            _totalNumberOfElements = value;
        }
        public void SetSoundToPlayWhenStopping(string value)
        {
            _soundToPlay = value;
        }

        /// <summary>
        /// Input is handled before movement, so a speed set by a hold in this frame is applied in
        /// the same frame.
        /// </summary>
        void Update()
        {
            if (IsInteractable)
            {
                HandleTouchInput();
            }

            if (_scrollWithSpeed)
            {
                UpdateShipListScroll();
            }
            else
            {
                GoToTargetPosition();
            }
        }

        /// <summary>
        /// Vector3.Lerp clamps its factor to 0..1, so once the elapsed time passes _snapToTime the
        /// object stays at the target. OnEndOfScroll fires in the first frame past that time, with
        /// the index taken from the position the previous frame left, and the flag is then cleared
        /// so it fires once per snap.
        /// </summary>
        void GoToTargetPosition()
        {
            var timeSinceScroll = Time.time - _snapToStarTime;
            if (_doScrollToTargetPosition)
            {
                if (timeSinceScroll > _snapToTime)
                {
                    if (OnEndOfScroll != null)
                    {
                        OnEndOfScroll(FindNearestShipIndex());
                    }
                    _doScrollToTargetPosition = false;
                }
                // A snap time near zero would divide by zero below, so the object jumps straight
                // to the target.
                if (Math.Abs(_snapToTime) < 0.001)
                {
                    transform.position = _snapToTargetPosition;
                }
                else
                {
                    var normalizedStartToTargetTime = timeSinceScroll / _snapToTime;
                    transform.position = Vector3.Lerp(_snapToStartPosition, _snapToTargetPosition, normalizedStartToTargetTime);
                }
            }
            else if (!_playedSoundWhenStoppingCamera && _soundToPlay != null)
            {
                SoundPlayer.Play(_soundToPlay);
                _playedSoundWhenStoppingCamera = true;
            }
        }

        public void SetCanvas(GameObject canvasObject)
        {
            _canvasObject = canvasObject;
        }

        /// <summary>
        /// The index is not range-checked here, so callers clamp it first. With distance 2, index 3
        /// gives a target x of -6, keeping the current y and z.
        /// </summary>
        public void SetStopAtShipIndexState(int shipIndex)
        {
            var targetScrollPosition = -shipIndex * _listElementDistance;
            _snapToTargetPosition = new Vector3(targetScrollPosition, transform.position.y, transform.position.z);
            _snapToStartPosition = transform.position;

            _snapToStarTime = Time.time;
            // Clearing the glide flag makes Update hand the movement to GoToTargetPosition from
            // the next frame.
            _scrollWithSpeed = false;
            _doScrollToTargetPosition = true;

            if (OnSetStopAtPositionState != null)
            {
                OnSetStopAtPositionState(shipIndex);
            }
        }

        /// <summary>
        /// Rounds to the nearest element by shifting half a spacing and then truncating toward
        /// zero. With distance 2, x = -4.9 gives -5.9, then -2.95, so index 2; x = -5.1 gives -6.1,
        /// then -3.05, so index 3. Positions right of the first element give 0, and results are
        /// capped at the last index.
        /// </summary>
        public int FindNearestShipIndex()
        {
            float stopPosition = transform.position.x - 0.5f * _listElementDistance;
            if (stopPosition > 0)
                stopPosition = 0;

            int nearestShipIndexFromRight = Math.Abs((int)(stopPosition / _listElementDistance));
            nearestShipIndexFromRight = nearestShipIndexFromRight < 0 ? 0 : nearestShipIndexFromRight;
            nearestShipIndexFromRight = nearestShipIndexFromRight > _totalNumberOfElements - 1 ? _totalNumberOfElements - 1 : nearestShipIndexFromRight;

            return nearestShipIndexFromRight;
        }

        void UpdateShipListScroll()
        {
            _scrollSpeed *= ScrollDecceleration;
            // Snaps only once the finger is lifted; during a hold each frame's drag keeps
            // replacing the speed.
            if (Mathf.Abs(_scrollSpeed) < MinScrollSpeed && !_isTouching)
            {
                var shipIndex = FindNearestShipIndex();
                SetStopAtShipIndexState(shipIndex);
            }
            else if (!(transform.position.x <= 0 && transform.position.x > -((_totalNumberOfElements-1) * _listElementDistance)))
            {
                _scrollSpeed *= OutOfBoundsScrollDecceleration;
            }
            transform.position += _scrollSpeed * Vector3.right;
        }

        void HandleTouchInput()
        {
            if (SingleTouchInput.hasInput())
            {
                var touchInputPosition = SingleTouchInput.getInputPosition();
                if (SingleTouchInput.hasValidStartInput())
                {
                    // A touch that starts over the canvas's UI is ignored, and _isTouching is not
                    // set, so its hold and release frames are skipped too.
                    if (_canvasObject != null && SingleTouchInput.IsScreenPositionOverUIObject(_canvasObject, touchInputPosition)) return;
                    _playedSoundWhenStoppingCamera = true;
                    _startTouchPosition = touchInputPosition;
                    _lastTouchPosition = touchInputPosition;
                    _isTouching = true;
                    if (OnStartedScroll != null)
                    {
                        OnStartedScroll();
                    }
                }
                else if (SingleTouchInput.hasValidHoldInput() && _isTouching)
                {              
                    // At 960 pixels wide, a 100 pixel move in a 0.016 s frame gives 100 × 2 × 0.4
                    // × 0.016 = 1.28, which is clamped to 1.2.
                    _scrollSpeed = (touchInputPosition.x - _lastTouchPosition.x) * _widthRatio * _sensitivity * Time.deltaTime;
                    _scrollSpeed = Mathf.Clamp(_scrollSpeed, -MaxScrollSpeed, MaxScrollSpeed);                
                    _lastTouchPosition = touchInputPosition;
                    _scrollWithSpeed = true;
                }
                else if (SingleTouchInput.hasValidStopInput() || SingleTouchInput.hasCancelledInput())
                {
                    if (_isTouching)
                    {
                        // A drag under 5% of screen width counts as a tap. A longer drag leaves
                        // the glide running, and UpdateShipListScroll snaps once it slows.
                        var dragDistance = GetDragScreenDistance(touchInputPosition, _startTouchPosition);
                        var nearestShipIndex = FindNearestShipIndex();
                        if (System.Math.Abs(dragDistance) < 0.05f)
                        {
                            // Screen y counts up from the bottom, so only taps above the lowest
                            // 30% of the screen step. The left 30% goes to the previous element
                            // and the right 30% to the next; anywhere else the list snaps to the
                            // current nearest element.
                            if (touchInputPosition.y > Screen.height * 0.3)
                            {
                                if (touchInputPosition.x < Screen.width * 0.3)
                                {
                                    nearestShipIndex--;
                                }
                                else if (touchInputPosition.x > Screen.width * 0.7)
                                {
                                    nearestShipIndex++;
                                }
                            }
                            // Clamped here because SetStopAtShipIndexState does not check the
                            // range; a left step from index 0 stays at 0.
                            nearestShipIndex = nearestShipIndex < 0 ? 0 : nearestShipIndex;
                            nearestShipIndex = nearestShipIndex > _totalNumberOfElements - 1 ? _totalNumberOfElements - 1 : nearestShipIndex;
                            SetStopAtShipIndexState(nearestShipIndex);
                        }

                        _isTouching = false;
                    }
                }
            }
        }

        /// <summary>
        /// Jumps straight to the element without a lerp and without firing either callback.
        /// </summary>
        public void LookAtShipAtIndex(int shipIndex)
        {
            // Cancels any snap or glide in progress so GoToTargetPosition or UpdateShipListScroll
            // does not pull the list away from the new position.
            _doScrollToTargetPosition = false;
            _scrollWithSpeed = false;
            var targetScrollPosition = -shipIndex * _listElementDistance;
            transform.position = new Vector3(targetScrollPosition, transform.position.y, transform.position.z);
            if (_soundToPlay != null)
            {
                if (skipFirstSound)
                {
                    skipFirstSound = false;
                    return;
                }
                SoundPlayer.Play(_soundToPlay);
                _playedSoundWhenStoppingCamera = true;

            }
        }

        /// <summary>
        /// Returns the signed horizontal drag as a fraction of screen width and drops y; a 96 pixel
        /// move on a 960 pixel screen gives 0.1.
        /// </summary>
        float GetDragScreenDistance(Vector3 inputPosition, Vector3 startPosition)
        {
            var dragDistanceVector = inputPosition - startPosition;
            Vector3 normalizedDragDistance = dragDistanceVector;
            normalizedDragDistance.x /= Screen.width;
            return normalizedDragDistance.x;
        }
    }
}
