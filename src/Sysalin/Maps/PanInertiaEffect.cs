/*
 * Continues a pan after release by gliding the map along its last motion. Every OnMapUpdated call
 * stores how far the center moved since the previous call. Begin pushes the release point eight
 * times along that change in tile space, and Update eases the map center from start to end until
 * End hands control back.
 */
using UnityEngine;

namespace Sysalin.Maps
{
	public class PanInertiaEffect : MonoBehaviour, IInertiaEffect
	{
		private const float Spread = 8f;
		private const float Threshold = 1f;
		[SerializeField] private AnimationCurve inertiaCurve;
		private float interiaSpeed = 2f;
		private bool isEffectBegin;
		private float angle;

		private OnlineMaps _map;
		private double lastPositionLng, lastPositionLat;
		private double previousCenterLng, previousCenterLat;
		private double fromTileX, fromTileY, toTileX, toTileY;
		private int mapScaleFactor;
		private double deltaCoordinateX, deltaCoordinateY;

		public string GetID()
		{
			return "pan";
		}

		public bool IsExecuting()
		{
			return isEffectBegin;
		}

		public void Initialize(OnlineMaps maps, bool isEnable)
		{
			enabled = isEnable;
			_map = maps;
			_map.OnMapUpdated += CalculateDeltaMovement;
			// Seeds the previous center so the first delta measures movement from this position,
			// not from zero.
			_map.GetPosition(out previousCenterLng, out previousCenterLat);
		}

		void OnDestroy()
		{
			if (_map)
				_map.OnMapUpdated -= CalculateDeltaMovement;
		}

		public void Begin(Vector2 inputPosition, params object[] obj)
		{
			isEffectBegin = true;
			angle = 0;
			mapScaleFactor = _map.zoom;

			_map.control.GetCoordsInternal(inputPosition, out lastPositionLng, out lastPositionLat);
			_map.projection.CoordinatesToTile(lastPositionLng, lastPositionLat, mapScaleFactor, out fromTileX, out fromTileY);
			// Spread scales the last per-update delta: a delta of 0.001 degrees longitude puts the
			// target 0.008 degrees away.
			_map.projection.CoordinatesToTile(lastPositionLng + (deltaCoordinateX * Spread), lastPositionLat + (deltaCoordinateY * Spread),
							mapScaleFactor, out toTileX, out toTileY);

			var distance = Vector2.Distance(new Vector2((float)fromTileX, (float)fromTileY), new Vector2((float)toTileX, (float)toTileY));
			// Glides shorter than one tile at the captured zoom are dropped, so a tiny flick does
			// not move the map.
			if (distance < Threshold)
				End();
		}

		public void End()
		{
			isEffectBegin = false;
			_map.control.InvokeBaseRelease();
		}

		private void Update()
		{
			if (isEffectBegin)
			{
				// Progress grows more slowly as the curve rises. If the curve gives 0 at 0, a
				// 0.016 s frame advances progress by 0.032.
				angle += Time.deltaTime * (1f - inertiaCurve.Evaluate(angle)) * interiaSpeed;
				if (angle > 1f)
					End();
				double x = ((toTileX - fromTileX) * angle) + fromTileX;
				double y = ((toTileY - fromTileY) * angle) + fromTileY;
				_map.projection.TileToCoordinates(x, y, mapScaleFactor, out x, out y);
				_map.SetPosition(x, y, false);
				_map.control.InvokeOnMapDrag();
				// Raising OnMapUpdated here also runs CalculateDeltaMovement, so the stored delta
				// follows the glide itself.
				_map.OnMapUpdated?.Invoke();
			}
		}

		public double GetProjectedOutputX()
		{
			// This reduces to toTileX, a tile coordinate at the zoom captured by Begin, not a
			// longitude.
			return (toTileX - fromTileX) + fromTileX;
		}

		public double GetProjectedOutputY()
		{
			return (toTileY - fromTileY) + fromTileY;
		}

		private void CalculateDeltaMovement()
		{
			_map.GetPosition(out var centerLng, out var centerLat);
			deltaCoordinateX = centerLng - previousCenterLng;
			deltaCoordinateY = centerLat - previousCenterLat;
			previousCenterLng = centerLng;
			previousCenterLat = centerLat;
		}

	}
}
