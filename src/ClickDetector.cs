using UnityEngine;

public class ClickDetector : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // A zero direction hits only 2D colliders at the clicked point. This requires a camera
        // tagged MainCamera.
        if (Input.GetMouseButtonDown(0))
        {
            // Cast a 2D ray from the mouse position
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.collider != null)
            {
                // Get the hit object
                Debug.Log("Clicked on: " + hit.collider.gameObject.name);
            }
        }
    }
}
