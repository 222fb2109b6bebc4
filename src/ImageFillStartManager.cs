using UnityEngine;
using UnityEngine.UI;

public class ImageFillStartManager : MonoBehaviour
{
    Image image;
    public GameObject startCurvedImage;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        switch (image.fillAmount > 0)
        {
            case true:

                startCurvedImage.SetActive(true);

                break;
            default:

                startCurvedImage.SetActive(false);

                break;
        }
    }
}
