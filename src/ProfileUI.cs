using TMPro;
using UnityEngine;

/// <summary>
/// Has no behavior; present so it can be attached to the profile screen.
/// </summary>
public class ProfileUI : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
