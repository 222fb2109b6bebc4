/*
 * Makes child Images ignore raycasts on pixels with alpha below 0.1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageBoard : MonoBehaviour
{
    void Start()
    {
        foreach (var item in GetComponentsInChildren<Image>())
        {
            item.alphaHitTestMinimumThreshold = 0.1f;
        }
    }
    void Update()
    {
    }
}
