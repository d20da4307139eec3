/*
 * Lets the user pick any number of files in a native dialog and shows their joined contents in the
 * output Text. One coroutine turns each path into a URI and fetches the files in turn.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Networking;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    public void OnPointerDown(PointerEventData eventData){}

    private void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (paths.Length > 0)
        {
            var urls = new List<string>(paths.Length);
            for (int i = 0; i < paths.Length; i++)
            {
                // Uri.AbsoluteUri turns a local path into a URI form that UnityWebRequest.Get
                // accepts.
                urls.Add(new System.Uri(paths[i]).AbsoluteUri);
            }
            StartCoroutine(OutputRoutine(urls.ToArray()));
        }
    }

    private IEnumerator OutputRoutine(string[] urlArr)
    {
        string outputText = "";
        // Requests run one after another, and contents are appended in dialog order with no
        // separator. A file that fails is logged and skipped.
        for (int i=0; i < urlArr.Length; i++){
            using (UnityWebRequest request = UnityWebRequest.Get(urlArr[i]))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    outputText += request.downloadHandler.text;
                }
                else
                {
                    Debug.LogError("Error loading file: " + request.error);
                }
            }
        }

        // The text is set only after every request finishes, and it becomes empty if all of them
        // fail.
        output.text = outputText;
    }
}
