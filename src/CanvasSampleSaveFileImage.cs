/*
 * Saves a fixed PNG image to a path the user picks in a native save dialog when the button is
 * clicked. The image bytes are built once at Awake and reused for every save.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private byte[] _textureBytes;
    void Awake()
    {
        int width = 100;
        int height = 100;
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                texture.SetPixel(x, y, Color.red);
            }
        }
        texture.Apply();
        // Only the encoded bytes are kept, so the 100x100 red texture is destroyed right after
        // encoding.
        _textureBytes = texture.EncodeToPNG();
        Destroy(texture);
    }

    public void OnPointerDown(PointerEventData eventData){}

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
        // A null or empty path means nothing was chosen. Otherwise any existing file at the path
        // is overwritten.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }
}
