// Stand-in of Fingers - Touch Gestures (DigitalRubyShared): FingersScript and the gesture recognizers, plain state.
// No touches are read; the player drives a recognizer through the stand-in-only GestureRecognizer.Simulate.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRubyShared
{
    public enum GestureRecognizerState { Possible, Began, Executing, Ended, Failed }

    [Flags]
    public enum SwipeGestureRecognizerDirection { Left = 1, Right = 2, Down = 4, Up = 8, Any = Left | Right | Down | Up }

    public delegate void GestureRecognizerStateUpdatedDelegate(GestureRecognizer gesture);

    public class GestureRecognizer
    {
        /// <summary>
        /// The allowed partners and RequireGestureRecognizerToFail are only stored; nothing here
        /// reads them. Fingers holds a gesture back until the required one fails and lets two
        /// gestures execute together only when that is allowed.
        /// </summary>
        private readonly List<GestureRecognizer> simultaneous = new();

        public event GestureRecognizerStateUpdatedDelegate StateUpdated;

        public GestureRecognizerState State { get; private set; }
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float DeltaX { get; private set; }
        public float DeltaY { get; private set; }
        public int MinimumNumberOfTouchesToTrack { get; set; } = 1;
        public int MaximumNumberOfTouchesToTrack { get; set; } = 1;
        public object PlatformSpecificView { get; set; }
        public GestureRecognizer RequireGestureRecognizerToFail { get; set; }

        public void AllowSimultaneousExecution(GestureRecognizer other)
        {
            if (other != null && !simultaneous.Contains(other)) simultaneous.Add(other);
        }

        public void DisallowSimultaneousExecutionWithAllGestures() => simultaneous.Clear();

        /// <summary>Stand-in only: puts the recognizer in the state with its focus at (x, y) and raises
        /// StateUpdated. The delta is the move from the previous focus (zero when the gesture begins).</summary>
        public void Simulate(GestureRecognizerState state, float x = 0, float y = 0)
        {
            bool continuing = state is GestureRecognizerState.Executing or GestureRecognizerState.Ended;
            DeltaX = continuing ? x - FocusX : 0;
            DeltaY = continuing ? y - FocusY : 0;
            FocusX = x;
            FocusY = y;
            State = state;
            StateUpdated?.Invoke(this);
        }
    }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public int NumberOfTapsRequired { get; set; } = 1;
        public float ThresholdSeconds { get; set; } = 0.35f;
    }

    public class LongPressGestureRecognizer : GestureRecognizer
    {
        public float MinimumDurationSeconds { get; set; } = 0.6f;
    }

    public class PanGestureRecognizer : GestureRecognizer
    {
        public bool AllowNewTouchesOverTime { get; set; }
        public float ThresholdUnits { get; set; } = 0.2f;
    }

    public class ScaleGestureRecognizer : GestureRecognizer
    {
        public float ThresholdUnits { get; set; } = 0.15f;
        /// <summary>Settable so the player can pinch.</summary>
        public float ScaleMultiplier { get; set; } = 1f;
    }

    public class RotateGestureRecognizer : GestureRecognizer
    {
        /// <summary>Settable so the player can twist.</summary>
        public float RotationDegreesDelta { get; set; }
    }

    public class SwipeGestureRecognizer : GestureRecognizer
    {
        public SwipeGestureRecognizerDirection Direction { get; set; } = SwipeGestureRecognizerDirection.Any;
        public float DirectionThreshold { get; set; } = 1.5f;
        public float ThresholdSeconds { get; set; }
        /// <summary>Settable so the player can swipe.</summary>
        public SwipeGestureRecognizerDirection EndDirection { get; set; } = SwipeGestureRecognizerDirection.Any;
    }

    /// <summary>The gesture host; made on first use and kept across scene loads.</summary>
    public class FingersScript : MonoBehaviour
    {
        private static FingersScript instance;
        private readonly List<GestureRecognizer> gestures = new();

        public static FingersScript Instance
        {
            get
            {
                if (instance == null)
                {
                    var host = new GameObject("FingersScript");
                    DontDestroyOnLoad(host);
                    instance = host.AddComponent<FingersScript>();
                }
                return instance;
            }
        }

        public IReadOnlyList<GestureRecognizer> Gestures => gestures;
        /// <summary>
        /// CaptureGestureHandler, ShowTouches and the mouse distance are never read here. Fingers
        /// calls the handler to decide whether the object under a touch captures the gesture.
        /// </summary>
        public Func<GameObject, bool?> CaptureGestureHandler { get; set; }
        public bool ShowTouches { get; set; }
        public float MouseDistanceInUnitsForScaleAndRotate { get; set; } = 2f;
        public List<Type> ComponentTypesToIgnorePassThrough { get; } = new();

        public bool AddGesture(GestureRecognizer gesture)
        {
            if (gesture == null || gestures.Contains(gesture)) return false;
            gestures.Add(gesture);
            return true;
        }

        public void RemoveGesture(GestureRecognizer gesture) => gestures.Remove(gesture);
    }
}
