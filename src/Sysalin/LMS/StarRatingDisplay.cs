/*
 * Draws a numeric rating as a row of star images whose fill amounts show whole and partial stars,
 * with the rounded number shown as text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sysalin.LMS
{
    public class StarRatingDisplay : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text reviewNumber;
        [SerializeField]
        private Image[] reviewStars;
        public void SetChangeReviewStars(float rating)
        {
            rating = (float) Math.Round(rating, 1);
            ResetDisplay();
            reviewNumber.text = rating.ToString();
            
            // 3.46 rounds to 3.5, which gives three full stars and a half-filled fourth. Values
            // above the star count fill every star with no partial one, and negative values fill
            // none.
            var fullStarCount = Mathf.Clamp(Mathf.FloorToInt(rating), 0, reviewStars.Length);
            float fractional = rating - fullStarCount;
            for (int i = 0; i < fullStarCount; i++)
            {
                reviewStars[i].fillAmount = 1;
            }

            if (fractional > 0 && fullStarCount < reviewStars.Length)
            {
                reviewStars[fullStarCount].fillAmount = fractional;
            }
        }

        private void ResetDisplay()
        {
            reviewNumber.text = "";
            foreach (var star in reviewStars)
            {
                star.fillAmount = 0;
            }
        }
	}
}
