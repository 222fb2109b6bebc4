/*
 * Keeps zooming after a zoom gesture ends, applying shrinking zoom steps around the point where
 * the effect began until eased progress passes 1.
 */
using UnityEngine;

namespace Sysalin.Maps
{
	public class ZoomInertiaEffect : MonoBehaviour, IInertiaEffect
	{
		private const float Spread = 3f;
		private const float Threshold = .1f;
		[SerializeField] private AnimationCurve inertiaCurve;
		private float interiaSpeed = 2f;
		private bool isEffectBegin;
		private float angle;

		private OnlineMapsControlBase _control;
		private Vector2 _lastInputPosition;
		private float zoomMultiplayer, remaining;

		public string GetID()
		{
			return "zoom";
		}

		public bool IsExecuting()
		{
			return isEffectBegin;
		}

		public void Initialize(OnlineMaps maps, bool isEnable)
		{
			enabled = isEnable;
			_control = maps.control;
		}

		public void Begin(Vector2 inputPosition, params object[] obj)
		{
			isEffectBegin = true;
			angle = 0;

			_lastInputPosition = inputPosition;
			// obj[0] must be a boxed float. A value of 0.5 gives a first step of 1.5, while
			// magnitudes under about 0.033 end the effect immediately.
			zoomMultiplayer = (float)obj[0] * Spread;
			remaining = zoomMultiplayer;

			if (Mathf.Abs(zoomMultiplayer) < Threshold)
				End();
		}

		public void End()
		{
			isEffectBegin = false;
			_control.map.OnMapUpdated?.Invoke();
		}

		private void Update()
		{
			if (isEffectBegin)
			{
				angle += Time.deltaTime * (1f - inertiaCurve.Evaluate(angle)) * interiaSpeed;
				if (angle > 1f)
					End();
				// The step decays with progress, falling to half its first size at progress 0.5,
				// and every step zooms about the same screen point.
				_control.ZoomOnPoint(remaining, _lastInputPosition);
				remaining = (1 - angle) * zoomMultiplayer;
			}
		}
	}
}
