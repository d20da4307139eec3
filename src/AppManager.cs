/*
 * Once at Awake, turns off vsync, targets 60 fps and keeps the app running while unfocused.
 */
using UnityEngine;


public class AppManager : MonoBehaviour
{
    void Awake()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        Application.runInBackground = true;
    }
}
