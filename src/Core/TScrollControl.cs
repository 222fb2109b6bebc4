/*
 * Provides the shared item record and row behaviour for dynamic scroll lists. TScroll carries an
 * id, map coordinates, zoom and the ListController that owns the item. Each time the scroll view
 * reuses a row for an item, DynamicScrollBase copies those values into the row and rewires edit,
 * center and delete to call back into that list. It also tracks a selected state that drives a
 * highlight fade and, unless block is set, an optional accordion.
 */
using TMPro;

using UI.Effects;

using UnityEngine;
using UnityEngine.UI;

using dynamicscroll;

namespace Core
{
	public class TScroll
	{
		public string uuid;
		public Vector2 coords;
		public float zoom;

		public ListController list;
	}

	public class DynamicScrollBase<T> : DynamicScrollObject<T>, ISelectableScrollItem where T : TScroll
	{
		[SerializeField]
		private TextMeshProUGUI position;

		[SerializeField]
		private UiFadeAlpha fadeEffect;

		[SerializeField]
		private UiFadeAlpha selectEffect;

		[SerializeField]
		private AccordeonElement accordeonElement;

		public Button editBtn;
		public Button centerButton;
		public Button deleteButton;

        public string Uuid => uuid;

		public string uuid;

		public Vector2 coords;
		public float zoom;
		public bool IsSelected { get; private set; }
		public bool IsInited { get; private set; }

		public bool block;

		public T data;

		public virtual void Awake()
		{
		}

		public override void UpdateScrollObject(T item, int index)
		{
			base.UpdateScrollObject(item, index);
			InitData(item);
		}

		public virtual void InitData(T item)
		{
			SetData(item);

			// Clearing before adding keeps one listener per button, not one more each time the row
			// is reused.
			editBtn.onClick.RemoveAllListeners();
			centerButton.onClick.RemoveAllListeners();
			deleteButton.onClick.RemoveAllListeners();

			centerButton.onClick.AddListener(() =>
			{
				item.list.CenterMap(data);
			});

			editBtn.onClick.AddListener(() =>
			{
				item.list.ShowData(data);
			});

			deleteButton.onClick.AddListener(() =>
			{
				item.list.DeleteItem(data);
			});

			// The accordion is set up only on a row's first InitData, so its size listener is
			// added once and reports the row's CurrentIndex at the moment of each change.
			if (IsInited)
				return;

			IsInited = true;

			if (!accordeonElement)
				return;
			accordeonElement.Init();
			accordeonElement.onSizeChange.AddListener(() => { item.list.UpdateSize(CurrentIndex); });
		}

		public virtual void SetData(T item)
		{
			data = item;
			uuid = item.uuid;
			coords = item.coords;
			zoom = item.zoom;
			// CurrentIndex counts from zero, so index 0 shows as "1.".
			position.text = (CurrentIndex + 1).ToString() + ".";
		}

		public virtual void Deselect()
		{
			if (!IsSelected)
				return;

			if (accordeonElement && !block)
				accordeonElement.CollapseInstant();
			IsSelected = false;
			// An inactive row cannot run the fade, so the highlight object is switched off
			// directly.
			if (!gameObject.activeSelf)
			{
				selectEffect.gameObject.SetActive(false);
				return;
			}
			selectEffect.Hide();
		}

		public virtual void SelectInstant()
		{
			if (IsSelected)
				return;
			if (accordeonElement && !block)
				accordeonElement.ExpandInstant();
			Select();
		}

		public virtual void Select()
		{
			if (IsSelected)
				return;

			IsSelected = true;
			selectEffect.Show();
			if (accordeonElement && !block)
				accordeonElement.Expand();
		}
	}
}
