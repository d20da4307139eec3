/*
 * Writes a fixed sample string to a text file chosen in a native save dialog when the button is
 * clicked.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private string _data = "Example text created by StandaloneFileBrowser";

    public void OnPointerDown(PointerEventData eventData){}

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
        // Nothing is written for a null or empty path, and an existing file at the path is
        // overwritten.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllText(path, _data);
        }
    }
}
