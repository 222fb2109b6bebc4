/*
 * Extends DragEventHelperEx with inspector-assigned references to a parent prefab and four icon
 * objects, and adds no behavior.
 */
using UnityEngine;
using UnityEngine.UI;
using UI.Scroll;

namespace SuperScrollView
{
    public class DragEventHelperScript : DragEventHelperEx
    {
        
        public GameObject parentPrefab;
        public GameObject leftIcon;
        public GameObject rightIcon;
        public GameObject auxilaryIcon1;
        public GameObject auxilaryIcon2;

    }
}
