// Stand-in of the "QR Code / Barcode Scanner and Generator" asset: QRCodeEncodeController.
// Encode makes a real QR code (QRCoder underneath) and raises onQREncodeFinished with its texture.
using QRCoder;
using UnityEngine;
using UnityEngine.Events;

public class QRCodeEncodeController : MonoBehaviour
{
    /// <summary>Pixels per module of the made texture.</summary>
    private const int ModulePixels = 8;

    public UnityEvent<Texture2D> onQREncodeFinished = new UnityEvent<Texture2D>();

    /// <summary>0 on success, raising onQREncodeFinished before it returns; -1 for empty content,
    /// -2 when the content does not fit in a QR code. The logo is not drawn in.</summary>
    public int Encode(string content, Texture2D logo = null)
    {
        if (string.IsNullOrEmpty(content))
            return -1;
        QRCodeData data;
        try
        {
            data = QRCodeGenerator.GenerateQrCode(content, QRCodeGenerator.ECCLevel.H);
        }
        catch (System.Exception e)
        {
            Debug.LogError("QR encode failed: " + e.Message);
            return -2;
        }

        var matrix = data.ModuleMatrix; // includes the quiet zone; row 0 is the top
        int modules = matrix.Count, size = modules * ModulePixels;
        var pixels = new Color32[size * size];
        var dark = new Color32(0, 0, 0, 255);
        var light = new Color32(255, 255, 255, 255);
        for (int y = 0; y < size; y++)
        {
            var row = matrix[modules - 1 - y / ModulePixels]; // Unity's textures start at the bottom row
            for (int x = 0; x < size; x++)
                pixels[y * size + x] = row[x / ModulePixels] ? dark : light;
        }

        var texture = new Texture2D(size, size);
        texture.SetPixels32(pixels);
        texture.Apply();
        onQREncodeFinished?.Invoke(texture);
        return 0;
    }
}
