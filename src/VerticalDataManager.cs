/*
 * Fills a column of axis labels from dataList once GraphValuesDerivationManager signals its data
 * is ready, formatting each value with CanvasStatisticsManager, and blanks them when disabled.
 * Labels past the end of the data show 0, and an empty dataList leaves the labels unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VerticalDataManager : MonoBehaviour
{
    public List<TextMeshProUGUI> textsList;
    public List<float> dataList = new List<float>();

    void OnEnable()
    {
        StartCoroutine(FillData());
    }

    void OnDisable()
    {
        ResetData();
    }

    public IEnumerator FillData()
    {
        // Runs again on each enable, so changes to dataList show after the object is toggled.
        yield return new WaitUntil(() => GraphValuesDerivationManager.Instance.graphDataCalculated);

        int counter = 0;
        if (dataList.Count > 0)
        {
            foreach (var item in textsList)
            {
                if (counter < dataList.Count)
                {
                    item.text = CanvasStatisticsManager.Instance.FormatNumber(dataList[counter], false);
                }
                else
                {
                    item.text = 0.ToString();
                }
                counter++;
            }
        }
    }

    public void ResetData()
    {
        int counter = 0;
        foreach (var item in textsList)
        {
            item.text = "";
            counter++;
        }
    }
}
