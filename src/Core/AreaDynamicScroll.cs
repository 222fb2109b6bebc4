/*
 * Shows one area entry in a scroll list. It fills labels from an AreaScroll item, putting
 * placeholder text in place of empty fields. It also wires a button that asks the item's list to
 * go to that area, on top of the base class's edit, center and delete wiring.
 */
using API;

using Markers;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Core
{
	public class AreaDynamicScroll : DynamicScrollBase<AreaScroll>
	{
		[SerializeField]
		private TextMeshProUGUI areaLabel;
		[SerializeField]
		private TextMeshProUGUI areaDescription;
		[SerializeField]
		private TextMeshProUGUI userLabel;
		[SerializeField]
		private TextMeshProUGUI dateLabel;
		[SerializeField]
		private Button goToArea;

		public AreaScroll data;

		public override void Awake()
		{
			base.Awake();

			// Delete and edit are only shown when SysalinAPI.AreaManager is set.
			deleteButton.gameObject.SetActive(SysalinAPI.AreaManager);
			editBtn.gameObject.SetActive(SysalinAPI.AreaManager);
		}

		public override void InitData(AreaScroll item)
		{
			base.InitData(item);

			// Rows are recycled, so old listeners are cleared to stop one press from going to
			// earlier items.
			goToArea.onClick.RemoveAllListeners();
			goToArea.onClick.AddListener(() =>
			{
				item.list.GoToArea(item);
			});
		}

		public override void SetData(AreaScroll item)
		{
			data = item;
			base.SetData(item);
			uuid = item.uuid;
			areaLabel.text = string.IsNullOrEmpty(item.label) ? "No label" : item.label;
			areaDescription.text = string.IsNullOrEmpty(item.descript) ? "No description" : item.descript;
			// Team wins over user: team "A" with user "B" shows "A", an empty team with user "B"
			// shows "B", and both empty shows "Not assigned".
			userLabel.text = string.IsNullOrEmpty(item.team)? string.IsNullOrEmpty(item.user)? "Not assigned" : item.user : item.team;
			dateLabel.text = string.IsNullOrEmpty(item.date) ? "No date" : item.date;
			coords = item.coords;
			zoom = item.zoom;
		}
	}
}
