using UnityEngine;
using UnityEngine.UI;

public class CircleSliderA : MonoBehaviour
{
    public bool b=true;
    public Image image;

    public float speed=0.5f;
    float time=0;
    public Text progress;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        speed = Random.Range(0.2f, 0.6f);
    }
    // Update is called once per frame
    void Update()
    {
        if (b)
        {
            time += Time.deltaTime * speed;
            image.fillAmount = time;
            if (progress)
            {
                progress.text = ((int)(image.fillAmount * 100)).ToString() + "%";
            }
            if (time > 1)
            {
                time = 0;
            }
        }
    }
}
