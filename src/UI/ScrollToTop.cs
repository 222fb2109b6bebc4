/*
 * Sets a ScrollRect's vertical position to its top or bottom end, by default one frame after the
 * object is enabled; reverse swaps which end counts as top.
 */
using AdvancedInputFieldPlugin;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class ScrollToTop : MonoBehaviour

	{
		[SerializeField]
		private ScrollRect scrollRect;

		[SerializeField]
		private SyncContentTransform syncContent;

		[SerializeField]
		private bool reverse;

		[SerializeField]
		private bool onEnable = true;

		private void OnEnable()
		{
			if (onEnable)
			{
				StartCoroutine(ScrollDelayed());
			}
		}

		/// <summary>
		/// Scrolls one frame after enabling rather than in the same frame.
		/// </summary>
		private IEnumerator ScrollDelayed()
		{
			yield return null;
			ScrollTop();
		}

		public void ScrollTop()
		{
			// In Unity, a normalized position of 1 is the top and 0 is the bottom.
			scrollRect.verticalNormalizedPosition = reverse ? 0f : 1f;
		}

		public void ScrollBottom()
		{
			scrollRect.verticalNormalizedPosition = reverse ? 1f : 0f;
		}
	}
}
