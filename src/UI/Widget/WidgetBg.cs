/*
 * Publishes its background Image, and that image's colour at Awake, through static properties; a
 * WidgetBg waking later replaces both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Widget
{
    public class WidgetBg : MonoBehaviour
    {
        [SerializeField] private Image bgImage;
        public static Image WidgetBgImage { get; private set; }
        public static Color StartColor { get; private set; }
        

        private void Awake()
        {
            WidgetBgImage = bgImage;
            StartColor = WidgetBgImage.color ;
        }
    }
}
