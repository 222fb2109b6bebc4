/*
 * Fills one row of the review list from a JSON node, then tells the list view to re-measure that
 * row so its height matches the new text.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.LMS
{
    public class ReviewDisplayUnit : MonoBehaviour
    {
        [SerializeField]
        private Image userDisplayIcon;
        [SerializeField]
        private TMP_Text usernameText;
        [SerializeField]
        private TMP_Text reviewText;
        [SerializeField]
        private TMP_Text dateText;
        
        [Space(10)]
        [SerializeField]
        private StarRatingDisplay starRatingDisplay;

        private SuperScrollView.LoopListView2 _loopListViewItem2;
        private int _index;
        
        public void SetData(SimpleJSON.JSONNode node, int index, SuperScrollView.LoopListView2 listView)
        {
            _index = index;
            _loopListViewItem2 = listView;
            
            // Each field is written only when its key exists, so a recycled row keeps its previous
            // text for a missing key.
            if (node.HasKey("employee"))
            {
                usernameText.text = node["employee"].Value;
            }

            if (node.HasKey("comments"))
            {
                reviewText.text = node["comments"].Value;
            }

            if (node.HasKey("createTime"))
            {
                dateText.text = node["createTime"].Value;
            }

            if (node.HasKey("rating"))
            {
                // The rating is the part before a slash, so "4/5" gives 4; a non-numeric part
                // makes int.Parse throw.
                starRatingDisplay.SetChangeReviewStars(int.Parse(node["rating"].Value.Split("/")[0]));
            }

            StartCoroutine(AdjustListView());
        }

        private IEnumerator AdjustListView()
        {
            // Waits for the end of the frame so the new text is laid out before the size change is
            // reported.
            yield return new WaitForEndOfFrame();
            _loopListViewItem2.OnItemSizeChanged(_index);
        }
    }
}
