/*
 * Lowers the CanvasScaler width/height match, once in Awake, for screens longer than baseAspect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CanvasResizer : MonoBehaviour
    {
        [SerializeField] private List<CanvasScaler> _scaler;

        [SerializeField, Range(0, 1)] private float baseMatch;
        [SerializeField] private float baseAspect;

        private float _oldVal = 0;

        public void Awake()
        {
            Resize(baseMatch);
        }

        private void Resize(float baseMatch)
        {
            var smallerDim = (Screen.width > Screen.height) ? Screen.height : Screen.width;
            var targetAspect = (float)((Screen.width > Screen.height) ? Screen.width : Screen.height) / smallerDim;
            if (targetAspect <= baseAspect) return;
            // Works out to baseMatch × baseAspect / targetAspect. Example: baseMatch 1 and
            // baseAspect 1.5 on a 1080×2340 screen (aspect 2.167) give about 0.69. Screens at or
            // below baseAspect keep their serialized values.
            var newmatch = baseMatch * (1 - baseAspect / targetAspect);
            var newMatch = baseMatch - newmatch;
            {
                foreach (var scaler in _scaler)
                {
                    scaler.matchWidthOrHeight = newMatch;
                }
                _oldVal = newMatch;
            }
        }
    }
}
