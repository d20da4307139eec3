/*
 * Pressing Return asks MenuManager to create a drawing; the listener disarms after one press and
 * rearms each time the component is enabled.
 */
using UnityEngine;

public class NewDrawingManager : MonoBehaviour
{
    private bool isListening;
    private MenuManager menuManager;


    void Start()
    {
        menuManager = FindFirstObjectByType<MenuManager>();
    }
    private void OnEnable()
    {
        isListening = true;
    }
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Return) && isListening)
        {
            CreateDrawing();
        }
    }

    private void CreateDrawing()
    {
        isListening = false;
        if (menuManager != null)
        {
            menuManager.CreateDrawing();
        } else { Debug.LogWarning("Unable to find Script!");  }
    }
}
