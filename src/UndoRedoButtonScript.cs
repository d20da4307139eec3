/*
 * Connects two pairs of undo and redo buttons to the ActionManager exposed by a UIServiceHub.
 * Clicks go to Undo and Redo, and each button's interactable state follows CanUndo and CanRedo
 * through OnHistoryChanged. Buttons start disabled in Awake and are bound in Start and again
 * whenever the hub reports ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class UndoRedoButtonScript : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Buttons")]
    public Button undoButton;
    public Button redoButton;

    [Header("FileMenu buttons")]
    public Button undoButton_1;
    public Button redoButton_1;
    

    private ActionManager boundManager;

    private void Awake()
    {
        SetButtons(false);
    }

    private void Start()
    {
        TryBind();
        // A drawing's manager only exists once the hub binds its workspace.
        if (app != null) app.OnReady += _ => TryBind();
    }

    public void TryBind()
    {
        if (app == null || app.actionManager == null) return;
        // Binding the same manager again is skipped, so repeated ready events don't add duplicate
        // listeners. A different manager is unbound first to remove the old listeners.
        if (boundManager == app.actionManager) return;

        Unbind();
        boundManager = app.actionManager;
        boundManager.OnHistoryChanged += RefreshButtons;

        undoButton.onClick.AddListener(boundManager.Undo);
        redoButton.onClick.AddListener(boundManager.Redo);

        undoButton_1.onClick.AddListener(boundManager.Undo);
        redoButton_1.onClick.AddListener(boundManager.Redo);

        RefreshButtons();
    }

    private void Unbind()
    {
        // The same method groups that were added are removed to detach them. Clearing the
        // reference lets a later TryBind bind afresh.
        if (boundManager == null) return;

        boundManager.OnHistoryChanged -= RefreshButtons;
        undoButton.onClick.RemoveListener(boundManager.Undo);
        redoButton.onClick.RemoveListener(boundManager.Redo);
        undoButton_1.onClick.RemoveListener(boundManager.Undo);
        redoButton_1.onClick.RemoveListener(boundManager.Redo);
        
        boundManager = null;
    }

    private void RefreshButtons()
    {
        if (boundManager == null)
        {
            SetButtons(false);
            return;
        }

        undoButton.interactable = boundManager.CanUndo;
        redoButton.interactable = boundManager.CanRedo;

        undoButton_1.interactable = boundManager.CanUndo;
        redoButton_1.interactable = boundManager.CanRedo;
    }

    void SetButtons(bool state)
    {
        undoButton.interactable = state;
        redoButton.interactable = state;
        undoButton_1.interactable = state;
        redoButton_1.interactable = state;
    }

    private void OnDestroy()
    {
        // Unbinding here stops the manager's history event from calling into this destroyed
        // component.
        Unbind();
    }
}
