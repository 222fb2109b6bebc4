/*
 * Each frame moves this RectTransform to toFollow's world position. First it calls
 * follower.UpdateMarker when the follower's own GameObject is inactive.
 */
using Map;
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(RectTransform))]
    public class FollowRect : MonoBehaviour
    {
        private RectTransform _rect;
        [SerializeField] RectTransform toFollow;
        [SerializeField] MapFollower follower;

        private void Awake()
        {
            _rect = GetComponent<RectTransform>();
        }

        private void Update()
        {
            if(follower && !follower.gameObject.activeSelf)
                follower.UpdateMarker();
            _rect.transform.position = toFollow.transform.position;
        }
    }
}
