/*
 * Builds the radial menu of pin types once the API reports it is initialized, and places it at the
 * tapped map coordinates. Each parent type with child pins gets its own submenu, cloned from the
 * subDispositionMenu template and stored in radialMenuDict under the parent's code. Picking such a
 * parent repoints subDispositionMenu at that clone. ShowMenu converts a screen position to map
 * coordinates, and ShowMenuAtCoords hides other windows before anchoring both menus there. Derived
 * classes override the click handlers to act on a choice.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using API;
using Map;
using UI;
using UnityEngine;
using Utils;

namespace Markers
{
    public partial class MarkerWheelBase : MonoBehaviour
    {
        [SerializeField]
        private Sprite pin;

        [SerializeField]
        protected MapWindowManager mapWindowManager;

        [SerializeField]
        protected RadialMenu radialMenu;

        [SerializeField]
        protected RadialMenu subDispositionMenu;

        [Header("Subdisposition Menu")]
        [SerializeField]
        private Sprite notHomeSprite;

        [SerializeField]
        private Sprite under30SecSprite;

        [SerializeField]
        private Color iconColor;

        /// <summary>
        /// Parent pin code mapped to its cloned submenu, filled by InitSubdispositionMenu.
        /// </summary>
        [SerializeField]
        protected Dictionary<string, RadialMenu> radialMenuDict = new Dictionary<string, RadialMenu>();


        /// <summary>
        /// Parent pin code mapped to its child pin types.
        /// </summary>
        private Dictionary<string, List<SysalinPinType>> _subPins = new Dictionary<string, List<SysalinPinType>>();

        /// <summary>
        /// Types shown on the main radial menu; derived classes index it by menu choice.
        /// </summary>
        protected List<SysalinPinType> _pinTypes = new List<SysalinPinType>();

        /// <summary>
        /// Screen position of the tap that opened the menu.
        /// </summary>
        protected Vector3 _spawnPos;

        /// <summary>
        /// Map coordinates of the menu, longitude in x and latitude in y.
        /// </summary>
        protected Vector2 _coords;

        /// <summary>
        /// Local position of the main menu, captured when it opens and reused to place a submenu.
        /// </summary>
        private Vector2 _currentPos;


        protected virtual IEnumerator Start()
        {
            // Registered under the names that the built-in sub-options below use as imgLink.
            SysalinPinType.Sprites[nameof(notHomeSprite)] = notHomeSprite;
            SysalinPinType.Sprites[nameof(under30SecSprite)] = under30SecSprite;
            yield return new WaitUntil(() => SysalinAPI.IsInitialized);
            SetPins(SysalinAPI.pinTypes);
        }

        private void SetPins(List<SysalinPinType> pinTypes)
        {
            // Hidden types and types without a code are left out before grouping.
            _subPins = FindSubpins(pinTypes.Where(p => !p.hide && !string.IsNullOrWhiteSpace(p.code)).ToList());

            SysalinPinType childGrp = SysalinAPI.TryGetPinType("Not Interested");
            if(childGrp == null)
            {
                childGrp = SysalinAPI.TryGetPinType("notinter");
            }
            // If that type exists but has no child pins, it gets two built-in options that use the
            // sprites registered in Start.
            if ( childGrp != null && (childGrp.pins == null || childGrp.pins.Count == 0))
            {
                _subPins.Add(childGrp.code, new() {new SysalinPinType {code = "Under 30 Seconds", label = "Under 30 Seconds",imgLink="under30SecSprite", color = iconColor},
                new SysalinPinType {code = "Pitched", label = "Pitched",imgLink="notHomeSprite", color = iconColor}});
            }
            
            foreach (var subPin in _subPins)
            {
                // Each parent not yet on the main menu is cloned from the API's type, and the
                // clone's label loses trailing digits and spaces, so "Not Home 2" becomes "Not
                // Home".
                if (!_pinTypes.Any(t => t.code.AreEqualStrings(subPin.Key)))
                {
                    SysalinPinType obj = SysalinAPI.TryGetPinType(subPin.Key);
                    if (obj != null)
                    {
                        SysalinPinType newSubPinType = (SysalinPinType)obj.Clone();
                        newSubPinType.label = newSubPinType.label.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ' ');
                        _pinTypes.Add(newSubPinType);
                    }
                }
            }

            radialMenu.SetPieceImageSprites(pin, _pinTypes, OnRadialButtonClick, false);
			InitSubdispositionMenu(_subPins);
        }

        protected virtual void OnRadialButtonClick(string code)
        {
            mapWindowManager.SkipTap();

            if (radialMenuDict.ContainsKey(code))
            {
                // subDispositionMenu now points at this parent's clone, which
                // OnSubRadialButtonClick and HasActiveMenu then read.
                subDispositionMenu = radialMenuDict[code];
                // The submenu is placed where the main menu opened and then anchored to the same
                // map coordinates.
                subDispositionMenu.rect.localPosition = _currentPos;
                radialMenu.Hide();
                subDispositionMenu.Show();
                subDispositionMenu.GetComponent<MapFollower>().SetCoordsPosition(_coords);
                subDispositionMenu.GetComponent<MapFollower>().UpdateMarker();
                subDispositionMenu.Show();
            }
        }

        protected virtual void OnSubRadialButtonClick(string code)
        {
        }

        public void BackNotIntr()
        {
            mapWindowManager.SkipTap();

            subDispositionMenu.Hide();
            radialMenu.Show();
        }

        private void InitSubdispositionMenu(Dictionary<string, List<SysalinPinType>> _subPinsDict)
		{
			// One list is cleared and refilled for each parent; each child is copied with only its
			// code, label, imgLink and color.
			List<SysalinPinType> subPinTypes = new List<SysalinPinType>();

			foreach (KeyValuePair<string, List<SysalinPinType>> subPin in _subPinsDict)
			{
				subPinTypes.Clear();

				foreach (SysalinPinType subtype in subPin.Value)
				{
					subPinTypes.Add(new SysalinPinType
					{
						code = subtype.code,
						label = subtype.label,
						imgLink = subtype.imgLink,
						color = subtype.color
					});
				}
				
				// Clones the template next to itself in the hierarchy; this runs from SetPins,
				// before any click repoints the field.
				RadialMenu subMenu = Instantiate(subDispositionMenu, subDispositionMenu.transform.parent);
				radialMenuDict.Add(subPin.Key, subMenu);
				subMenu.SetPieceImageSprites(pin, subPinTypes, OnSubRadialButtonClick, true);
                // The clone and its effect, if any, are registered as popup bounds with
                // mapWindowManager.
                mapWindowManager.AddPopupBounds(subMenu.GetComponent<IsMouseInsideRect>());
                if (subMenu.effect)
                {
                    mapWindowManager.AddPopupBounds(subMenu.effect.GetComponent<IsMouseInsideRect>());
                }
            }
		}

		public void ShowMenu(Vector2 tapPos)
        {
            _spawnPos = tapPos;
            ShowMenu();
        }

        protected virtual void ShowMenu()
        {
            _coords = OnlineMaps.instance.control.GetCoords(_spawnPos);
            StartCoroutine(ShowMenuAtCoords());
        }

        protected virtual IEnumerator ShowMenuAtCoords()
        {
            // Other windows are hidden first. _currentPos is read after the follower gets the
            // coordinates and before Show.
            yield return mapWindowManager.HideRoutine();
            radialMenu.GetComponent<MapFollower>().SetCoordsPosition(_coords);
            subDispositionMenu.GetComponent<MapFollower>().SetCoordsPosition(_coords);
            _currentPos = (Vector2)radialMenu.GetComponent<RectTransform>().localPosition;
            radialMenu.Show();
        }
    }
}
