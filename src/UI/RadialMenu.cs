using System;
using System.Collections.Generic;
using API;
using TMPro;
using UI.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// A wheel of buttons around a map point (a MapFollower on the same object keeps it there).
    /// Pin type wheels build one piece per type from piecePrefab; the edit, owner and appointment
    /// wheels use the buttons set in the scene. Show and Hide switch the object at once; the fade
    /// backdrop (effect) plays only when showFade was set before Show.
    /// </summary>
    public class RadialMenu : MonoBehaviour
    {
        [SerializeField] private Transform piecesParent;

        /// <summary>A button with the pin sprite as its graphic, an icon Image and a label.</summary>
        [SerializeField] private Button piecePrefab;

        [SerializeField] private float radius = 150f;

        /// <summary>Button sets of the edit wheel, chosen by SetMode.</summary>
        [SerializeField] private GameObject[] modes = Array.Empty<GameObject>();

        public UiShowUpEffectBase effect;

        [NonSerialized] public bool showFade;

        private List<(string code, GameObject piece)> _pieces = new List<(string code, GameObject piece)>();

        public RectTransform rect => (RectTransform)transform;

        private Transform Pieces => piecesParent ? piecesParent : transform;

        /// <summary>
        /// Menus start closed, without their backdrop.
        /// </summary>
        public void Init()
        {
            if (effect)
            {
                effect.gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds one piece per type, clicking it passes the type's code. A sub wheel keeps the
        /// first slot free for its back button.
        /// </summary>
        public void SetPieceImageSprites(Sprite pin, List<SysalinPinType> types, Action<string> onClick, bool isSubMenu)
        {
            foreach (var (_, piece) in _pieces)
            {
                Destroy(piece);
            }
            // A new list, so a copy made with Instantiate never shares it.
            _pieces = new List<(string code, GameObject piece)>();

            var firstSlot = isSubMenu ? 1 : 0;
            var slots = types.Count + firstSlot;
            for (var i = 0; i < types.Count; i++)
            {
                var type = types[i];
                var piece = Instantiate(piecePrefab, Pieces);
                var background = piece.targetGraphic as Image;
                if (background)
                {
                    background.sprite = pin;
                    background.color = type.color;
                }
                foreach (var icon in piece.GetComponentsInChildren<Image>(true))
                {
                    if (icon != background)
                    {
                        icon.sprite = type.img;
                        icon.color = type.img ? Color.white : Color.clear;
                        break;
                    }
                }
                var label = piece.GetComponentInChildren<TMP_Text>(true);
                if (label)
                {
                    label.text = type.label;
                }
                ((RectTransform)piece.transform).anchoredPosition = SlotPosition(i + firstSlot, slots);
                var code = type.code;
                piece.onClick.AddListener(() => onClick?.Invoke(code));
                _pieces.Add((code, piece.gameObject));
            }
        }

        /// <summary>Shows the buttons of one mode of the edit wheel.</summary>
        public void SetMode(int mode)
        {
            for (var i = 0; i < modes.Length; i++)
            {
                modes[i].SetActive(i == mode);
            }
        }

        public void ResetElements()
        {
            foreach (var (_, piece) in _pieces)
            {
                piece.SetActive(true);
            }
        }

        /// <summary>Hides the pieces of a code, e.g. the pin's current type.</summary>
        public void HideElementsWithCode(string code)
        {
            foreach (var (pieceCode, piece) in _pieces)
            {
                if (Utils.Helper.AreEqualStrings(pieceCode, code))
                {
                    piece.SetActive(false);
                }
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            if (effect && showFade)
            {
                effect.Show();
            }
            showFade = false;
        }

        public void Hide()
        {
            if (effect && effect.gameObject.activeSelf)
            {
                effect.Hide();
            }
            gameObject.SetActive(false);
        }

        /// <summary>Slot i of n, clockwise from the top.</summary>
        private Vector2 SlotPosition(int i, int n)
        {
            var angle = 2f * Mathf.PI * i / Mathf.Max(1, n);
            return new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * radius;
        }
    }
}
