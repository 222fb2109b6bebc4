/*
 * Each time this object is enabled, it starts GameplanDataManager's dropdown-loading coroutine and
 * sets its init flag.
 */
using UnityEngine;

public class GameplanParentEnableManager : MonoBehaviour
{
    public void OnEnable()
    {
        StartCoroutine(GameplanDataManager.Instance.InitializeUserDropdownItems());
        GameplanDataManager.Instance.init = true;
    }
}
