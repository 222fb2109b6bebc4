/*
 * Puts a user's image and first initial into an icon. It creates the given prefab under a
 * container and passes the URL to that copy's ImageLoader.
 */
using TMPro;
using UnityEngine;
using Leaderboard;

public class SelectedUserIcon : MonoBehaviour
{
    [SerializeField]private Transform imageInstantiateContainer;
    [SerializeField]private TextMeshProUGUI labelFirstLetter;

    public void SetImageIconProperties(GameObject imagePrefab, string URL, string label, Color color)
    {
        // The parameter is reused to hold the new instance; the prefab the caller passed is not
        // changed.
        imagePrefab = Instantiate(imagePrefab, imageInstantiateContainer);
        imagePrefab.GetComponent<ImageLoader>().SetImageURL(URL, 256);
        // label must have at least one character; an empty string throws here.
        labelFirstLetter.text = label[0].ToString();
        labelFirstLetter.color = color;
    }
}
