/*
 * Represents one section row in an intro card list, which is a bio, slideshow or video section,
 * with drag, edit and delete buttons. One of three setters fills the row from backend data for its
 * section type. Each setter also rebinds the edit and delete buttons to the IntroCardController,
 * which opens the edit or delete popup for this row. The getters return the stored title,
 * description, video URL and slide URLs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Leaderboard;

public class SectionItem : MonoBehaviour
{
    [SerializeField] private Button dragButton;
    [SerializeField] private Button editButton;
    [SerializeField] private Button deleteButton;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private string description;
    [SerializeField] private string _videoURL;
    [SerializeField] private string thumbnailURL;
    [SerializeField] private List<string> slideImageurls;
    public TypesOfSection sectionType;
    /// <summary>
    /// Position of the section in the list; the setters assign it only when not editing, so an edit
    /// keeps the existing position.
    /// </summary>
    public int Order { get; set; }

    //set bio values by backend
    public void SetBioValuesBackend(bool isEditing, string _title, string _description, TypesOfSection _sectionType, IntroCardController controller, int _order = 0)
    {
        title.text = _title;
        description = _description;
        sectionType = _sectionType;

        if (!isEditing)
        {
            Order = _order;
        }
        // Existing listeners are removed first, so repeated calls leave exactly one handler per
        // button.
        editButton.onClick.RemoveAllListeners();
        deleteButton.onClick.RemoveAllListeners();



        editButton.onClick.AddListener(() =>
        {
            // The title is read at click time; a bio section passes null for the video URL, the
            // thumbnail and the slide list.
            controller.OpenEditSectionPopup(this, sectionType, title.text, description, null, null, null);
        });

        deleteButton.onClick.AddListener(() =>
        {
            controller.OpenDeleteSectionPopup(title.text, this);
        });
    }

    //set slideshow values by backend
    public void SetSlideValuesBackend(bool isEditing, string _title, List<string> imagesLink, TypesOfSection _sectionType, IntroCardController controller, int _order = 0)
    {
        title.text = _title;
        Debug.Log($"Type: {_sectionType}");
        Debug.Log("Title: " + _title);
        sectionType = _sectionType;
        if (!isEditing)
        {
            Order = _order;

        }
        editButton.onClick.RemoveAllListeners();
        deleteButton.onClick.RemoveAllListeners();
        // URLs are appended to those already held rather than replacing them.
        slideImageurls.AddRange(imagesLink);



        editButton.onClick.AddListener(() =>
        {
            controller.OpenEditSectionPopup(this, sectionType, title.text, description, null, null, slideImageurls);
        });

        deleteButton.onClick.AddListener(() =>
        {
            controller.OpenDeleteSectionPopup(title.text, this);
        });
    }


    //set video values by backend
    public void SetVideoValuesBackend(bool isEditing, string _title, string videoURL, TypesOfSection _sectionType, bool shouldShowContent, IntroCardController controller, string _thumbnailURL = null, int _order = 0)
    {
        // Description is not set here; the edit popup receives whatever the field already holds.
        this.sectionType = _sectionType;
        _videoURL = videoURL;
        this.title.text = _title;

        if (!isEditing)
        {
            Order = _order;
        }
        thumbnailURL = _thumbnailURL;

        editButton.onClick.RemoveAllListeners();
        deleteButton.onClick.RemoveAllListeners();
        editButton.onClick.AddListener(() =>
        {
            controller.OpenEditSectionPopup(this, sectionType, title.text, description, _videoURL, _thumbnailURL, null);
        });

        deleteButton.onClick.AddListener(() =>
        {
            controller.OpenDeleteSectionPopup(title.text, this);
        });
    }


    #region  getters
    public string GetTitle()
    {
        return title.text;
    }

    public string GetDescription()
    {
        return description;
    }

    public string GetVideoURL()
    {
        return _videoURL;
    }

    public List<string> GetSlideImageUrls()
    {
        // Never returns null: a missing list yields a new empty one, which is not stored.
        return slideImageurls ?? new List<string>();
    }
    #endregion


    public void SetVideoThumbnailURL(string _thumbnailURL)
    {
        thumbnailURL = _thumbnailURL;
    }

}
