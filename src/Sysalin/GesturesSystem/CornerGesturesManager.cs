/*
 * Detects swipes that begin within CornerWidth pixels of a screen edge and reports them through
 * static events. A press on an edge starts tracking and raises OnGestureStarted. Each held frame
 * records how far the pointer moved since the previous frame. The release raises
 * OnGestureCompleted or OnGestureCancelled, then tracking resets.
 */
using Core;
using DigitalRubyShared;
using System;
using UnityEngine;

namespace Sysalin.GesturesSystem {
    public class CornerGesturesManager : MonoBehaviour
    {
        private const int CornerWidth = 60;
        private const int SwipeThreshold = 60;
        private const float SwipeSpeed = 130f;

        private bool isStarted;
        private Vector2 startPosition, lastPosition;
        private float deltaSwipe;
        private SwipeGestureRecognizerDirection currentDirection;

        public static event Action<Vector2> OnGestureStarted;
        public static event Action<Vector2, SwipeGestureRecognizerDirection> OnGestureCompleted;
        public static event Action OnGestureCancelled;

        private void Update() {
            if (Controls.StartTouch()) {
                // Edges are tested bottom, top, left, right, and the direction points away from
                // that edge; a press in the bottom-left corner therefore counts as Up.
                if (Input.mousePosition.y < CornerWidth) {
                    OnCornerTouchStarted(Input.mousePosition, SwipeGestureRecognizerDirection.Up);
                } else if (Input.mousePosition.y >= Screen.height - CornerWidth) {
                    OnCornerTouchStarted(Input.mousePosition, SwipeGestureRecognizerDirection.Down);
                } else if (Input.mousePosition.x < CornerWidth) {
                    OnCornerTouchStarted(Input.mousePosition, SwipeGestureRecognizerDirection.Right);
                } else if (Input.mousePosition.x >= Screen.width - CornerWidth) {
                    OnCornerTouchStarted(Input.mousePosition, SwipeGestureRecognizerDirection.Left);
                }
            } else if (Controls.EndTouch() && isStarted) {
                // deltaSwipe holds the movement of the last held frame, not of the whole drag: a
                // 300-pixel drag whose final frame moved 20 pixels is cancelled, since 20 is not
                // above 130.
                if (deltaSwipe > SwipeSpeed) {
                    if (Vector3.Distance(startPosition, Input.mousePosition) >= SwipeThreshold) {
                        Debug.Log("Swipe Detected.");
                        OnGestureCompleted?.Invoke(Input.mousePosition, currentDirection);
                    }
                    else {
                        OnGestureCancelled?.Invoke();
                    }
                } else {
                    OnGestureCancelled?.Invoke();
                }

                isStarted = false;
                // Any marks that no edge press is being tracked.
                currentDirection = SwipeGestureRecognizerDirection.Any;
            } else if (Controls.IsTouching() && isStarted) {
                deltaSwipe = Vector2.Distance(lastPosition, Input.mousePosition);
                lastPosition = Input.mousePosition;
            }
        }

        private void OnCornerTouchStarted(Vector2 mousePosition, SwipeGestureRecognizerDirection swipeDirection) {
            isStarted = true;
            startPosition = mousePosition;
            lastPosition = mousePosition;
            currentDirection = swipeDirection;

            OnGestureStarted?.Invoke(mousePosition);
        }
    }
}
