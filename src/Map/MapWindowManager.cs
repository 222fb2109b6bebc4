/*
 * Coordinates the map's popups: the marker placer, marker editor, appointment editor and owner
 * popup. It opens them in response to taps, long presses or explicit Show calls, and hides them
 * all when the map is dragged or zoomed or a touch starts outside every registered popup rect. A
 * post-processing Volume fades in while a menu is shown and out when menus are hidden.
 * SettingsController's DropPinOnTap decides whether a tap or a long press opens the placer. The
 * _skipTap flag set by the Show*Menu methods makes the next map tap be consumed without opening
 * the placer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Markers;
using Owners;
using Sysalin.Maps;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Utils;
using Volume = UnityEngine.Rendering.Volume;

namespace Map
{
    public class MapWindowManager : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake keeps this slot. Later ones leave it unchanged.
        /// </summary>
        public static MapWindowManager Instance;

        [SerializeField]
        private MarkerPlacer markerPlacer;

        [SerializeField]
        private Volume volume;

        [SerializeField]
        private MarkerEdit markerEdit;

        [SerializeField]
        private Appt3dEdit appt3dEdit;

        [SerializeField]
        private OwnerPopup ownerPopup;

        /// <summary>
        /// Rects inside which a touch does not close menus. More can be registered at runtime
        /// through AddPopupBounds.
        /// </summary>
        [SerializeField]
        private List<IsMouseInsideRect> popupBounds;

        private bool _skipTap;

        private bool _disableNextUpdate;

        /// <summary>
        /// True if any of the four popups is open. HideAll and the tap logic both depend on it.
        /// </summary>
        private bool HasAnyActiveMenu =>
            markerPlacer.HasActiveMenu ||
            markerEdit.HasActiveMenu ||
            ownerPopup.HasActiveMenu ||
            appt3dEdit.HasActiveMenu;

        private void Awake()
        {
            if (!Instance)
                Instance = this;
        }

        private void Start()
        {
            OnlineMaps.instance.control.OnMapDrag += NotShow;
            OnlineMaps.instance.control.OnMapZoom += NotShow;

            MapGesturesController.Instance.OnMapTapped.AddListener(TryShowPlacerOnTap);
            MapGesturesController.Instance.OnLongPress.AddListener(TryShowPlacerOnHold);
        }

        private void Update()
        {
            // Acts only when Controls.StartTouch() reports true and MapGesturesController reports
            // the cursor over a UI element.
            if (!Controls.StartTouch())
                return;

            if (MapGesturesController.Instance.IsCursorOnUIElement())
                TryHide();
        }

        private void TryHide()
        {
            if (!HasAnyActiveMenu)
                return;

            // A touch inside a registered popup rect leaves menus open so the popup itself can be
            // used.
            if (IsCursorOverMenu())
                return;

            HideAll();
        }

        /// <summary>
        /// Destroyed or inactive entries are skipped, so stale references in the list do no harm.
        /// </summary>
        public bool IsCursorOverMenu()
        {
            foreach (IsMouseInsideRect popupBound in popupBounds)
            {
                if (!popupBound)
                    continue;
                if (!popupBound.isActiveAndEnabled)
                    continue;
                if (popupBound.IsMouseOver())
                    return true;
            }

            return false;
        }

        public void AddPopupBounds(IsMouseInsideRect rect)
        {
            // Prevents duplicates when the same rect registers more than once.
            if (popupBounds.Contains(rect))
                return;

            popupBounds.Add(rect);
        }

        /// <summary>
        /// A skip flag, if set, is consumed and the tap ignored. A drag is also ignored. If a menu
        /// was open, the tap only closes it; otherwise the placer opens at the touch and the effect
        /// fades in.
        /// </summary>
        private void TryShowPlacerOnTap(Vector2 touchPosition)
        {
            if (!SettingsController.Instance.DropPinOnTap)
                return;

            if (_skipTap)
            {
                ResetSkipTap();
                return;
            }

            if (MapGesturesController.Instance.IsDragged)
                return;

            // Captured before HideAll, which closes the menus and would make this read false.
            var prevStateActive = HasAnyActiveMenu;

            HideAll();

            if (prevStateActive)
                return;

            markerPlacer.ShowMenu(touchPosition);

            ShowEffect();
        }

        private void ShowEffect()
        {
            // Stops a running fade in the other direction so two coroutines don't fight over
            // volume.weight. This stops every coroutine on this component.
            StopAllCoroutines();
            StartCoroutine(VolumeUp());
        }

        private IEnumerator VolumeUp()
        {
            volume.enabled = true;
            volume.weight = 0;

            // Weight rises by 5 per second, so it passes 0.9 after about 0.18 s and then snaps to
            // 1.
            while (volume.weight < .9)
            {
                yield return null;
                volume.weight += Time.deltaTime * 5;
            }

            volume.weight = 1;
        }

        private IEnumerator VolumeDown()
        {
            volume.weight = 1;

            // Weight falls by 10 per second, so it goes from 1 to below 0.1 in about 0.09 s. The
            // Volume is then disabled.
            while (volume.weight > .1)
            {
                yield return null;
                volume.weight -= Time.deltaTime * 10;
            }

            volume.enabled = false;
            volume.weight = 0;
        }

        public void ResetSkipTap()
        {
            _skipTap = false;
        }

        /// <summary>
        /// Used only when DropPinOnTap is off. Unlike the tap path, it does not start the fade-in,
        /// so the fade-out begun by HideAll keeps running.
        /// </summary>
        private void TryShowPlacerOnHold(Vector2 touchPosition)
        {
            if (SettingsController.Instance.DropPinOnTap)
                return;

            HideAll();
            markerPlacer.ShowMenu(touchPosition);
        }

        private void OnDestroy()
        {
            if (OnlineMaps.instance)
            {
                OnlineMaps.instance.control.OnMapDrag -= NotShow;
                OnlineMaps.instance.control.OnMapZoom -= NotShow;
            }
        }

        private void NotShow()
        {
            HideAll();
        }

        /// <summary>
        /// Each popup is hidden only if it is open. The fade-out starts even when nothing was open.
        /// </summary>
        public void HideAll()
        {
            if (markerPlacer.HasActiveMenu)
                markerPlacer.HidePlaceMenu();

            if (markerEdit.HasActiveMenu)
                markerEdit.HideEditMenu();

            if (appt3dEdit.HasActiveMenu)
                appt3dEdit.HideOwnerMenu();

            if (ownerPopup.HasActiveMenu)
                ownerPopup.HideOwnerMenu();

            HideEffect();
        }

        private void HideEffect()
        {
            StopAllCoroutines();
            StartCoroutine(VolumeDown());
        }

        /// <summary>
        /// Hides all popups and waits for the animations to be done
        /// </summary>
        public IEnumerator HideRoutine()
        {
            // Hides the open popups one after another, waiting for each animation. The Volume is
            // not touched.
            if (markerPlacer.HasActiveMenu)
                yield return markerPlacer.Hide();

            if (markerEdit.HasActiveMenu)
                yield return markerEdit.Hide();

            if (appt3dEdit.HasActiveMenu)
                yield return appt3dEdit.Hide();

            if (ownerPopup.HasActiveMenu)
                yield return ownerPopup.Hide();
        }

        public void ShowEditMenu(Marker3d marker)
        {
            if (MapGesturesController.Instance.IsDragged)
                return;

            markerEdit.ShowEditMenu(marker);

            // Marks the next map tap to be ignored once.
            SkipTap();

            ShowEffect();
        }

        public void SkipTap()
        {
            _skipTap = true;
        }

        public void ShowHomeOwnerMenu(Owner3d marker)
        {
            if (MapGesturesController.Instance.IsDragged)
                return;

            ownerPopup.ShowMenu(marker);

            SkipTap();

            ShowEffect();
        }

        public void ShowApptMenu(Appt3d appt)
        {
            if (MapGesturesController.Instance.IsDragged)
                return;

            appt3dEdit.ShowMenu(appt);

            SkipTap();

            ShowEffect();
        }
    }
}
