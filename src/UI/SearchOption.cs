/*
 * Holds references to one search option's button and text label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class SearchOption : MonoBehaviour
	{
		public Button button;

		public TextMeshProUGUI label;
	}
}
