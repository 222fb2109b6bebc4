/*
 * Renders the assigned camera once into an offscreen texture of the set size and copies the pixels
 * into a Texture2D. When asked, it saves them as a PNG in the app's persistent data folder.
 */
using System.IO;
using UnityEngine;

public class ScreenshotMaker : MonoBehaviour
{
    private readonly string FILENAME = "KnockBase_";

    private readonly string EXT = ".png";
    
    [SerializeField] private Camera _cam;
    
    [SerializeField] private int _width = 1280;
    [SerializeField] private int _height = 720;

    public void TakeScreenshot(bool doSave = false)
    {
        RenderTexture rt = new RenderTexture(_width, _height, 24);
        RenderTexture prev = _cam.targetTexture;
        // The previous target is restored afterwards, so the camera's normal output is left as it
        // was.
        _cam.targetTexture = rt;
        _cam.Render();

        Texture2D screenshot = new Texture2D(_width, _height, TextureFormat.RGB24, false);
        // ReadPixels copies from the active RenderTexture, so rt must be made active first.
        RenderTexture.active = rt;
        screenshot.ReadPixels(new Rect(0, 0, _width, _height), 0, 0);
        screenshot.Apply();

        RenderTexture.active = null;

        _cam.targetTexture = prev;

        if (doSave)
        {
            byte[] bytes = screenshot.EncodeToPNG();
            var path = GetPath();
            File.WriteAllBytes(path, bytes);
            Debug.Log($"Screenshot saved! Path -> {path}");
        }
    }

    private string GetPath()
    {
        var date = System.DateTime.Now;
        // The tick count keeps each file name unique, even for several shots taken on the same
        // day.
        var extra = $"_{date.ToString("yyyy-MM-dd")}_{date.Ticks}";
               return Path.Combine(Application.persistentDataPath, FILENAME + extra + EXT);
    }
}
