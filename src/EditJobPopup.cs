/*
 * Opens and closes the edit-job modal by passing both calls to its animation controller.
 */
using UnityEngine;
using Sysalin.UI.Controllers;

public class EditJobPopup : MonoBehaviour
{
    [SerializeField] private UIModalAnimationController _uiModalAnimationController;

    public void Open()
    {
        _uiModalAnimationController.Open();
    }

    public void Close()
    {
        _uiModalAnimationController.Close();
    }
}
