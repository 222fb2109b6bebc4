/*
 * Component that exposes one text field so a tag prefab's label can be set.
 */
using TMPro;
using UnityEngine;

public class TagTVC : MonoBehaviour
{
    [SerializeField] public TMP_Text title;
    
}
