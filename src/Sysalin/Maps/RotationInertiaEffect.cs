/*
 * Keeps an orbit camera turning after a rotate gesture ends. It adds a shrinking step to the
 * camera's y rotation each frame until eased progress passes 1.
 */
using UnityEngine;

namespace Sysalin.Maps
{
	public class RotationInertiaEffect : MonoBehaviour, IInertiaEffect
	{
		private const float Spread = 3f;
		private const float Threshold = 4f;
		[SerializeField] private AnimationCurve inertiaCurve;
		private float interiaSpeed = 2f;
		private bool isEffectBegin;
		private float angle;

		private OnlineMapsControlBase _control;
		private Vector2 _lastInputPosition;
		private OnlineMapsCameraOrbit _cameraOrbit;
		private float rotateMultiplayer, remaining;

		public string GetID()
		{
			return "rotate";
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
			// obj must hold the camera orbit first and a boxed float second; any other type makes
			// these casts throw.
			_cameraOrbit = (OnlineMapsCameraOrbit)obj[0];
			rotateMultiplayer = (float)(obj[1]) * Spread;
			remaining = rotateMultiplayer;

			// With Spread 3, gesture values under 4/3 in magnitude end the effect at once.
			if (Mathf.Abs(rotateMultiplayer) < Threshold)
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
				_cameraOrbit.rotation.y += remaining;
				// The step falls linearly with progress: a gesture value of 2 gives a multiplier
				// of 6, so the first frame adds 6, and at progress 0.5 the next frame adds 3.
				remaining = (1 - angle) * rotateMultiplayer;
			}
		}
	}
}
