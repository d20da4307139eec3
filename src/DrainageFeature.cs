/*
 * Drives the placing of Aco objects. SelectAco starts a mode in which a semi-transparent ghost
 * copy of AcoPrefab follows the world cursor. Each left click fixes the ghost in place at full
 * opacity and a new ghost is made on the next frame, until Return ends the mode. Q and E rotate
 * the ghost during placing. The mode sets the grid snap mode, edit-mode UI and help prompts held
 * by other managers when it starts, and StopPlacing restores them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DrainageFeature : MonoBehaviour
{
    public GameObject AcoPrefab;
    public Transform DrainsParent;


    /// <summary>
    /// isAcoSelected drives the per-frame placing loop. iscreated is true from the moment a ghost
    /// is made until it is placed or placing stops.
    /// </summary>
    private bool isAcoSelected = false;
    public bool isPlacingObject = false;
    [Header("CurrentOBJ")]
    public GameObject Obj = null;
    private bool iscreated = false;
    private GridManager grid;
    private CursorManager cursorManager;
    private Toolbar tb;
    private HelperTextScript helpPrompt;
    private InterfaceManager interfaceManager;

    void Start()
    {
        grid = FindFirstObjectByType<GridManager>();
        cursorManager = FindFirstObjectByType<CursorManager>();
        tb = FindFirstObjectByType<Toolbar>();
        helpPrompt = FindFirstObjectByType<HelperTextScript>();
        interfaceManager = FindFirstObjectByType<InterfaceManager>();
    }

    /// <summary>
    /// Resets the flags so LateUpdate makes a fresh ghost at once; the prompts and snap mode follow
    /// 0.2 s later in EditMode.
    /// </summary>
    public void SelectAco()
    {
        isAcoSelected = true;
        isPlacingObject = true;
        iscreated = false;
        StartCoroutine(EditMode());
    }

    IEnumerator EditMode()
    {
        yield return new WaitForSeconds(0.2f);
        // Placing stopped during the wait (Return pressed at once): there is nothing to set up.
        if (!isAcoSelected)
            yield break;
        grid.SnapToSquareMode();
        interfaceManager.EnterEditMode("Placing Aco");
        helpPrompt.AddHelpText(new KeyValuePair<Sprite, string>(helpPrompt.LeftMouseButton, "[Place Aco]"),
            new KeyValuePair<Sprite, string>(helpPrompt.RotateKey, "[Rotate Aco]"),
                new KeyValuePair<Sprite, string>(helpPrompt.EnterKey, "[Cancel Aco]"));
        // Deactivated after the texts are added; StopPlacing makes it active again and clears the
        // texts.
        helpPrompt.active = false;
    }

    public void LateUpdate()
    {
        if (isAcoSelected)
        {
            
            if (Input.GetKeyDown(KeyCode.Return))
            {
                StopPlacing();
            }

            // Only one ghost exists at a time: a new one is made only when none is held and none
            // is flagged as created.
            if (Obj == null && iscreated == false)
            {
                CreateGhostOBJ(AcoPrefab);
            }
            else if (Obj != null)
            {
                // The ghost follows the cursor's local position every frame until it is placed.
                Obj.transform.localPosition = cursorManager.worldCursor.transform.localPosition;
                if (Input.GetMouseButtonDown(0))
                {
                    PlaceGameObject();
                    helpPrompt.HighlightPrompt(helpPrompt.LeftMouseButton, true);
                }
            }
        }

        // Rotation is gated by isPlacingObject rather than isAcoSelected. Each key press turns the
        // ghost 45 degrees about the Z axis, with Q and E turning in opposite directions.
        if (isPlacingObject && Obj != null)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                RotateObject(45);
                helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                RotateObject(-45);
                helpPrompt.HighlightPrompt(helpPrompt.RotateKey, true);
            }
        }
    }

    /// <summary>
    /// Undoes everything SelectAco and EditMode set up and destroys any unplaced ghost. Placed Acos
    /// are kept because Obj no longer refers to them.
    /// </summary>
    private void StopPlacing()
    {
        isAcoSelected = false;
        iscreated = false;
        isPlacingObject = false;
        helpPrompt.active = true;
        helpPrompt.ClearHelpTexts(true);
        interfaceManager.ExitEditMode();
        grid.DefaultSnapMode();
        if (Obj != null)
            Destroy(Obj);
    }

    void CreateGhostOBJ(GameObject prefab)
    {
        iscreated = true;
        Obj = Instantiate(prefab, cursorManager.worldCursor.transform.localPosition, Quaternion.identity, DrainsParent.transform);
        Obj.gameObject.name = prefab.name + "(ghost)";
        // An alpha of 0.4 marks the ghost as not yet placed; PlaceGameObject restores it to 1.
        SetAcoAlpha(0.4f);
    }

    /// <summary>
    /// Needs a ghost in Obj. Clearing Obj and iscreated lets the next LateUpdate make a new ghost,
    /// so several Acos can be placed in one session.
    /// </summary>
    public void PlaceGameObject()
    {
        GameObject go = Obj;
        SetAcoAlpha(1f);
        Obj = null;
        go.gameObject.name = "Aco";
        iscreated = false;

        // The placed object's Image now receives raycasts.
        go.GetComponent<Image>().raycastTarget = true;
        AcoScript aco = go.GetComponent<AcoScript>();
        if (aco != null)
        {
            aco.Point.gameObject.SetActive(true);
            // While placing carries on, the next ghost keeps square snapping; StopPlacing restores it.
            if (!isAcoSelected)
                grid.DefaultSnapMode();
        }
    }

    void RotateObject(float amount)
    {
        if (Obj != null)
        {
            Obj.transform.Rotate(Vector3.forward, amount);
        }
    }

    /// <summary>
    /// Needs a Button on Obj whose targetGraphic is an Image. Only the alpha channel changes.
    /// </summary>
    private void SetAcoAlpha(float alpha)
    {
        if (Obj != null)
        {
            Graphic graphic = Obj.GetComponent<Button>().targetGraphic as Image;
            Color color = graphic.color;
            color.a = alpha;
            graphic.color = color;
        }
    }
}
