using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fitter is needed; the Image is optional, and without one the update does nothing.
/// </summary>
[RequireComponent(typeof(AspectRatioFitter))]

public class AutoAspectRatioFitter : MonoBehaviour
{
    //this script is to change aspect ratio of images to that of sprite based on what is put in.

    private Image imageComponent;
    private AspectRatioFitter aspectRatioFitter;

    private void Awake()
    {
        aspectRatioFitter = GetComponent<AspectRatioFitter>();
        imageComponent = GetComponent<Image>();
    }

    private void Start()
    {
        UpdateAspectRatio();
    }

    public void UpdateAspectRatio()
    {
        if (imageComponent != null && imageComponent.sprite != null)
        {
            // E.g. a 1920x1080 sprite gives about 1.78.
            float aspectRatio = imageComponent.sprite.rect.width / imageComponent.sprite.rect.height;
            aspectRatioFitter.aspectRatio = aspectRatio;
        }
    }
}
