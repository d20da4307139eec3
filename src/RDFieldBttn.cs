using UnityEngine;

//Doubles used for the recent drawings list
public class RDFieldBttn : MonoBehaviour
{
    public string filePath;

    private MenuManager menumanager;
    private RecentDrawingScript recentdrawingscript;
    private AutoSaveManager autosaveManager;
    // Start is called before the first frame update
    void Start()
    {
        // Both managers are optional at runtime; LoadDrawing checks each for null before use.
        menumanager = FindFirstObjectByType<MenuManager>();

        recentdrawingscript = (RecentDrawingScript)GetComponentInParent(typeof(RecentDrawingScript));

        autosaveManager = FindFirstObjectByType<AutoSaveManager>();
    }


    //Loads the file associated with the button and move the file to the front of the list
    public void LoadDrawing()
    {
        // The current drawing is autosaved before the load replaces it, so unsaved work is kept.
        if (autosaveManager != null)
            autosaveManager.CreateAutoSaveFile(false);

        if(menumanager != null)
        {
            // LoadRecentDrawing takes an array, so the single path is wrapped.
            string[] filepaths = { filePath };
            menumanager.LoadRecentDrawing(filepaths);
        }

        // Runs after the load request so this path becomes the most recent entry in the list.
        if(recentdrawingscript != null)
            recentdrawingscript.UpdateList(filePath);
    }
}
