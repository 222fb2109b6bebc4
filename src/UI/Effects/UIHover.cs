/*
 * Gives a UI element a hover state. On pointer enter, the text and image take hoverColor and the
 * listed objects are switched on. On pointer exit, the colors captured in Start are restored and
 * those objects are switched off again. Start has to run before the first exit; otherwise the
 * restored colors are the default all-zero Color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using System;
using Core;
using Random = UnityEngine.Random;
using SuperScrollView;
using UI;

namespace UI.Effects
{
    public class UIHover : MonoBehaviour,  UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Image img;
        [SerializeField] private GameObject[] toEnable;
        public Color hoverColor;

        private Color _baseTextColor;
        private Color _baseImageColor;

        private void Start()
        {
            if (!text)
            {
                text = GetComponent<TextMeshProUGUI>();
            }

            if (text)
            {
                _baseTextColor = text.color;
                // Only a graphic that sits on this object itself stays a raycast target. An
                // assigned graphic on another object is excluded from raycasts, so its bounds do
                // not take part in hit testing.
                var temp = GetComponent<TextMeshProUGUI>();
                if (temp)
                {
                    text.raycastTarget = temp == text;
                }
                else
                {
                    text.raycastTarget = false; 
                }
            }

            if (img)
            {
                _baseImageColor = img.color;
                // Same rule as for the text: img is a raycast target only when it is this object's
                // own Image.
                var baseImg = GetComponent<Image>();
                if (baseImg)
                {
                    img.raycastTarget = baseImg == img;
                }
                else
                {
                    img.raycastTarget = false; 
                }
            }
        }


        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (text)
            {
                text.color = hoverColor;
            }

            if (img)
            {
                img.color = hoverColor;
            }

            // These objects stay on only while the pointer is inside. Exit switches all of them
            // off, whatever state they had before.
            foreach (var to in toEnable)
            {
                to.SetActive(true);
            }
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (text)
            {
                text.color = _baseTextColor;
            }

            if (img)
            {
                img.color = _baseImageColor;
            }

            foreach (var to in toEnable)
            {
                to.SetActive(false);
            }
        }
    }
}
