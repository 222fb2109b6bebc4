/*
 * One row of the chart table, built as ChartLabel cells from a list of column keys. The
 * one-argument SetData fills a header row with the keys themselves. The three-argument form reads
 * each key's value from the user's JSON and then sets the name and image from SysalinAPI.users.
 * Both forms destroy existing cells first, so calling them again rebuilds the row.
 */
using System.Collections.Generic;
using API;
using Leaderboard;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Widgets
{
    public class ChartElement : MonoBehaviour
    {
        [SerializeField] private ChartLabel labelPrefab;
        public Button removeButton;
        [SerializeField] private TMP_Text elementName;
        [SerializeField] private Transform labelParent;
        [SerializeField] private ImageLoader image;

        public void SetData(List<string> displayData)
        {
            //remove prev
            foreach (Transform child in labelParent)
            {
                Destroy(child.gameObject);
            }

            var i = 0;
            foreach (var data in displayData)
            {
                var chartLabel = Instantiate(labelPrefab, labelParent);
                chartLabel.SetData(data);

                // Header rows highlight even cells (0, 2, 4) while user rows below highlight odd
                // ones.
                if (i % 2 == 0)
                {
                    chartLabel.Highlight();
                }

                i++;
            }
        }

        public void SetData(string userId, JSONNode newData, List<string> displayData)
        {
            //remove prev
            foreach (Transform child in labelParent)
            {
                Destroy(child.gameObject);
            }

            var i = 0;
            foreach (var displayKey in displayData)
            {
                var chartLabel = Instantiate(labelPrefab, labelParent);
                chartLabel.SetData(newData[displayKey].Value);
                if (i % 2 == 1)
                {
                    chartLabel.Highlight();
                }

                i++;
            }

            // For a uuid not in SysalinAPI.users the cells stay filled, but the name and image are
            // left unchanged.
            if (!SysalinAPI.users.TryGetValue(userId, out var user)) return;

            if (elementName)
            {
                elementName.text = user.label;
            }

            if (image)
            {
                image.SetImageURL(user.imgLink, 256);
            }
        }
    }
}
