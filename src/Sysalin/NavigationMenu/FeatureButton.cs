/*
 * Handles a menu feature button click: it closes the navigation menu, then opens the developed
 * in-app page, or a web view of Href when the entry has neither Model nor Cmd, or otherwise a list
 * view, while null Data only closes the menu.
 */
using TMPro;
using UnityEngine;

namespace Sysalin.NavigationMenu
{
    public class FeatureButton : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _label;

        [HideInInspector]
        public MenuElementData Data;
      
        public void Click()
        {
            NavigationMenu.Instance.Close(false);
            
            if (Data != null)
            {
                if (Data.IsFeatureDeveloped)
                {
                    NavigationMenu.Instance.OpenPage(Data.DevelopedMenuElement);
                }
                else
                {
                    if(string.IsNullOrWhiteSpace(Data.Model) && string.IsNullOrWhiteSpace(Data.Cmd))
                    {
                        NavigationMenu.Instance.OpenWebView(Data.Label, Data.Href);
                    }
                    else
                    {
                        NavigationMenu.Instance.OpenListView(Data);
                    }
                }
            }
        }
    }
}
