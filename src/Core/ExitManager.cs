/*
 * Collects IExitable components from the configured objects at Start and forwards app lifecycle
 * events to them: focus loss, app pause and the ShiftControls pause event call OnPause, quitting
 * calls OnExit, and each pass saves PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;
using Widgets;

namespace Core {
  public class ExitManager : MonoBehaviour {
    [SerializeField] private GameObject[] exitToCollect;
    private List<IExitable> exit;

    private void Start() {
      exit = new List<IExitable>();
      foreach (var e in exitToCollect) {
        var items = e.GetComponents<IExitable>();
        // GetComponents returns an empty array when nothing matches, so such objects add nothing.
        if (items == null || items.Length == 0) continue;
        exit.AddRange(items);
      }
      
      ShiftControls.onPause.AddListener(Paused);
    }

    private void Paused(bool paused) {
      if (paused) Paused();
    }

    private void OnApplicationFocus(bool hasFocus) {
      // Events before the API is initialised are ignored; regaining focus redraws the map instead
      // of pausing.
      if (!API.SysalinAPI.IsInitialized) return;
      if (!hasFocus) Paused();
      else OnlineMaps.instance.RedrawImmediately();
      API.SysalinAPI.LastLoginDetails.SaveInMemory();
    }

    private void Paused() {
      Pause();
      PlayerPrefs.Save();
    }

    private void OnApplicationPause(bool pauseStatus) {
      if (!API.SysalinAPI.IsInitialized) return;
      if (pauseStatus) {
        Pause();
        PlayerPrefs.Save();
      }
    }

    public void OnApplicationQuit() {
      Exit();
      PlayerPrefs.Save();
    }

    private void Exit() {
      // Calls arriving before Start has built the list do nothing.
      if (exit == null) return;
      foreach (var item in exit) {
        item.OnExit();
      }
    }

    private void Pause() {
      if (exit == null) return;
      foreach (var item in exit) {
        item.OnPause();
      }
    }
  
  }
}
