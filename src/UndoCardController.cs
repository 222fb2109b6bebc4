/*
 * Shows a countdown card for a job's next status and commits it through
 * SysalinPreviewCardAPI.SetCheckInType only once the slider has run down. The next button starts
 * the card through StartUndoCard, which keeps the coroutine handle. UndoButton uses that handle to
 * stop the countdown, hide the card and turn the next button back on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using API;
using UnityEngine.UI;
using TMPro;

public class UndoCardController : MonoBehaviour
{

    [Header("Undo Card")]
    [SerializeField] private float sliderDuration = 3f;
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI detailText;
    [SerializeField] private Button undoButton;
    [SerializeField] private Button nextButton;
    [SerializeField] private GameObject undoCardUI;

    /// <summary>
    /// Handle of the running ShowUndoCard coroutine; set to null after an undo.
    /// </summary>
    private Coroutine _checkInCoroutine;


    void OnEnable()
    {
        // When object is enable, ensure the slider start at the max value
        slider.value = slider.maxValue;
    }

    void SetText(string statusLabel)
    {
        detailText.text = $"{statusLabel} started";
    }


    /// <summary>
    /// The next button starts the undo card for the job's next status and stays off until Undo or
    /// the job's next status.
    /// </summary>
    public void SetNextStatus(SysalinJobCheckInType nextStatus, string jobUUID)
    {
        nextButton.interactable = true;
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(() =>
        {
            nextButton.interactable = false;
            StartCoroutine(StartUndoCard(nextStatus, jobUUID));
        });
    }

    public IEnumerator StartUndoCard(SysalinJobCheckInType nextStatus,string jobUUID)
    {
        // The stored handle belongs to the inner ShowUndoCard coroutine, which is the one
        // UndoButton stops.
        yield return _checkInCoroutine = StartCoroutine(ShowUndoCard(nextStatus, jobUUID));
        
    }

    IEnumerator ShowUndoCard(SysalinJobCheckInType nextStatus, string jobUUID) 
    {
        detailText.text = $"{nextStatus.label} started";
        undoCardUI.SetActive(true);
        float elapsedTime = 0f;
        float startValue = slider.value;

        while (elapsedTime < sliderDuration)
        {
            elapsedTime += Time.deltaTime;
            // Drains linearly from the starting value to 0 over sliderDuration. Starting at 1 with
            // a 3-second duration, the slider reads 0.5 after 1.5 seconds.
            slider.value = Mathf.Lerp(startValue, 0f, elapsedTime / sliderDuration);
            yield return null;
        }

        slider.value = 0f;

        // Reached only if the countdown was not stopped, so an undo before this point sends
        // nothing.
        yield return StartCoroutine(SysalinPreviewCardAPI.SetCheckInType(nextStatus.value,jobUUID));
        undoCardUI.SetActive(false);
    }

    public void UndoButton() 
    {
        if (_checkInCoroutine != null)
        {
            StopCoroutine(_checkInCoroutine);
            _checkInCoroutine = null;
        }
        undoCardUI.SetActive(false);
        nextButton.interactable = true;
        // Puts the slider back at its maximum so the next countdown starts full again.
        slider.value = slider.maxValue;
    }
}
