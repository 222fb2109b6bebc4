/*
 * Models navigation menu entries. DevelopedMenuElement links a label to an in-app page and shows
 * or hides that page, trying its UiFadeAlpha first, then its UIModalAnimationController, and
 * otherwise toggling the GameObject. MenuElementData parses one menu node and its nested submenus
 * from JSON and keeps the entry's pin state in PlayerPrefs, keyed by label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sysalin.UI.Controllers;
using UI.Effects;
using UnityEngine.Events;

namespace Sysalin.NavigationMenu
{
    [Serializable]
    public class DevelopedMenuElement
    {
        public bool IsDefaultPinned = false;
        [Space(10)]
        public string Label;
      
        public GameObject Page;
        [SerializeField]
        private UnityEvent _onFeatureActive = null;

        /// <summary>
        /// The feature-active event fires exactly once on every path. The page is opened only when
        /// it is inactive, and with no page only the event fires.
        /// </summary>
        public void Select()
        {
            if (Page == null)
            {
	            _onFeatureActive?.Invoke();
                return;
            }
            
            if (Page.activeSelf)
            {
	            _onFeatureActive?.Invoke();
            }
            else
            {
                if (Page.TryGetComponent(out UiFadeAlpha fadeAlpha))
                {
                    fadeAlpha.Show();
                }
                else if(Page.TryGetComponent(out UIModalAnimationController controller))
                {
                    controller.Open();
                }
                else
                {
                    Page.SetActive(true);
                }
                
                _onFeatureActive?.Invoke();
            }
        }
        
        /// <summary>
        /// Uses the same component order as Select to hide the page. With no page it does nothing,
        /// and it raises no event.
        /// </summary>
        public void Unselect()
        {
            if (Page  == null)
            {
                return;
            }
            
            if (Page.TryGetComponent(out UiFadeAlpha fadeAlpha))
            {
                fadeAlpha.Hide();
            }
            else if(Page.TryGetComponent(out UIModalAnimationController controller))
            {
                controller.Close();
            }
            else
            {
                Page.SetActive(false);
            }
        }
        
        public int DefaultPlacementIndex = -1;
    }

    public class MenuElementData
    {
        /// <summary>
        /// The pin key is this prefix plus Label, for example "NM_PIN_MENU_LABEL_Reports". Entries
        /// that share a label therefore share a pin state.
        /// </summary>
        private const string k_PlayerPrefPrefix = "NM_PIN_MENU_LABEL_";
        
        public readonly bool Create;
        public readonly bool Delete;
        public readonly string Href;
        public readonly string NativeHref;
        public readonly string Route;
        public readonly string Label;
        public readonly string Model;
        public readonly string Cmd;
        public readonly string Img;
        
        public event Action<bool> OnPinStatusChange;
        public int SiblingIndex{ get; set; }
        public bool IsFeatureDeveloped { get; set; }
        public DevelopedMenuElement DevelopedMenuElement { get; set; }
        
        public UnityEvent OnSelected = new UnityEvent();
        
        public Dictionary<string, MenuElementData> SubMenuElements = new Dictionary<string, MenuElementData>();
        
        /// <summary>
        /// Keys that are absent leave fields at false or null. Children are parsed recursively. A
        /// child is dropped when NavigationMenu.Instance reports its label as disabled, or when an
        /// earlier sibling already has that label, so the first one wins. NavigationMenu.Instance
        /// must exist while nested menus are parsed.
        /// </summary>
        public MenuElementData(SimpleJSON.JSONNode node)
        {
            if (node.HasKey("create")) { Create = node["create"].AsBool; }
            if (node.HasKey("delete")) { Delete = node["delete"].AsBool; } 
            if (node.HasKey("href")) { Href = node["href"]; } 
            if (node.HasKey("nativeHref")) { NativeHref = node["nativeHref"]; } 
            if (node.HasKey("route")) { Route = node["route"]; } 
            if (node.HasKey("label")) { Label = node["label"]; } 
            if (node.HasKey("img")) { Img = node["img"]; } 
            if (node.HasKey("model")) { Model = node["model"]; } 
            if (node.HasKey("cmd")) { Cmd = node["cmd"]; } 

            // -1 until something assigns a position.
            SiblingIndex = -1;
            
            if (node.HasKey("menu"))
            {
                SimpleJSON.JSONArray childMenus = node["menu"].AsArray.AsArray;

                foreach (var child in childMenus)
                {
                    MenuElementData data = new MenuElementData(child.Value);

                    if (NavigationMenu.Instance.IsFeatureDisabled(data.Label) == false)
                    {
                        if (!SubMenuElements.ContainsKey(data.Label))
                        {
                            SubMenuElements[data.Label] = data;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// This is for pinning/unpinning a feature.
        /// </summary>
        public bool IsFeaturePinned()
        {
            // Only a stored 1 counts as pinned. A missing key reads as 0, so entries start
            // unpinned.
            int status = PlayerPrefs.GetInt(k_PlayerPrefPrefix + Label, 0);
            
            if (status != 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Writes the pin state without raising OnPinStatusChange. ChangePinStatus writes the same
        /// key and also notifies listeners.
        /// </summary>
        public void SetPinStatus(bool newStatus)
        {
            PlayerPrefs.SetInt(k_PlayerPrefPrefix + Label, newStatus? 1 : 0);
        }
        
        public void ChangePinStatus(bool pinStatus)
        {
            PlayerPrefs.SetInt(k_PlayerPrefPrefix + Label, pinStatus? 1 : 0);
            OnPinStatusChange?.Invoke(pinStatus);
        }
    }
}
