/*
 * Animates a graph's bars to heights proportional to dataList, scaled so that the sixth vertical
 * axis value marks a full bar. Each time the object is enabled, FillData starts and waits until
 * GraphValuesDerivationManager reports graphDataCalculated. It then tweens each bar of the
 * four-week or five-week set, chosen by GraphManager.week5, over one second.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BarsManager : MonoBehaviour
{
    public List<float> dataList = new List<float>();

    public List<UnityEngine.UI.Image> fourWeeksbarsList;
    public List<UnityEngine.UI.Image> fiveWeeksbarsList;

    public VerticalDataManager verticalDataManager;
    public GraphManager GraphManager;

    private void OnEnable()
    {
        StartCoroutine(FillData());
    }

    public IEnumerator FillData()
    {
        yield return new WaitUntil(()=> GraphValuesDerivationManager.Instance.graphDataCalculated);

        Debug.Log("Inside FillData with count: " + dataList.Count);

        // Example: dataList {2, 5, 10} with 10 at vertical index 5 gives 0.2, 0.5 and 1.0, and a
        // fourth bar tweens to 0. With an empty dataList no bar is touched.
        List<float> calculatedDataList = CreateNormalizedList(dataList);
        int dataIter = 0;
        List<UnityEngine.UI.Image> activeBarsList = !GraphManager.week5 ? fourWeeksbarsList : fiveWeeksbarsList;

        if (calculatedDataList.Count > 0)
        {
            foreach(var bar in activeBarsList)
            {
                if (dataIter < calculatedDataList.Count)
                {
                    bar.DOFillAmount(calculatedDataList[dataIter], 1f);
                }
                else
                {
                    bar.DOFillAmount(0f, 1f);
                }
                
                dataIter++;
            }
        }
    }

    /// <summary>
    /// Tweens every bar in the active set to empty over a quarter second.
    /// </summary>
    public void ResetData()
    {
        int dataIter = 0;
        List<UnityEngine.UI.Image> activeBarsList = !GraphManager.week5 ? fourWeeksbarsList : fiveWeeksbarsList;

        foreach (var bar in activeBarsList)
        {
            bar.DOFillAmount(0f, 0.25f);
            dataIter++;
        }
    }

    public List<float> CreateNormalizedList(List<float> baseList)
    {
        Debug.Log("Inside CreateNormalizedList with count: " + baseList.Count);

        List<float> normalizedDataList = new List<float>();

        if(baseList.Count > 0)
        {
            for(int i = 0; i < baseList.Count; i++)
            {
                // Needs at least six vertical values. Lerp clamps its factor, so values above the
                // top give 1 and negative values give 0.
                normalizedDataList.Add(ReturnNormalizedValue(baseList[i], 0, verticalDataManager.dataList[5]));
            }
        }

        return normalizedDataList;
    }

    private float ReturnNormalizedValue(float currentValue, float startValue, float endValue)
    {
        return Mathf.Lerp(0, 1, (currentValue - startValue) / (endValue - startValue));
    }
}
