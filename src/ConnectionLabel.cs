/*
 * A list entry for one chamber connection. Initialize stores the chamber code, tints the icon,
 * sets the name and positions the new-line button. The delete and new-line actions pass this label
 * to the ChamberPropertiesManager found in the scene. UpdatePosition shows coordinates through the
 * scene's message prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConnectionLabel : MonoBehaviour
{
    [Header("UI References")]
    public Image icon;
    public TextMeshProUGUI nameText;

    [Header("Actions")]
    public RectTransform newLineButton;
    public Button deleteButton;

    [HideInInspector]
    public string chamberCode;

    private ChamberPropertiesManager chamberPropertiesManager;
    private MessagePromptScript prompt;

    /// <summary>
    /// Both scene lookups happen here, so the actions and UpdatePosition do nothing if they are
    /// called before Start has run or if the scene has no such object.
    /// </summary>
    void Start()
    {
        chamberPropertiesManager = FindFirstObjectByType<ChamberPropertiesManager>();
        prompt = FindFirstObjectByType<MessagePromptScript>();
    }

    public void Initialize(Color color, string labelName, Vector2 relativePos, string code)
    {
        chamberCode = code;

        if (icon)
        {
            icon.color = color;
        }

        if (nameText)
        {
            nameText.text = labelName;
        }

        AdjustNewLineButtonOffset();
    }

    public void UpdatePosition(Vector2 relativePos)
    {
        if (prompt == null) return;
        
        // Both coordinates are shown with two decimals; for example (0.456, 1.2) becomes "X: 0.46
        // Y: 1.20".
        prompt.SendPrompt($"X: {relativePos.x:F2} Y: {relativePos.y:F2}", true, true);
    }

    private void AdjustNewLineButtonOffset()
    {
        if(newLineButton == null) return;
        float xOffset = -5f;
        // activeSelf checks only the delete button's own flag. The new-line button goes to x = -20
        // when the delete button takes the edge, or to -5 otherwise, and its y is left unchanged.
        if (deleteButton != null && deleteButton.gameObject.activeSelf) {
            xOffset = -20f;
        }
        Vector2 buttonPos = newLineButton.anchoredPosition;
        buttonPos.x = xOffset;
        newLineButton.anchoredPosition = buttonPos;
    }

    public void deleteConnection()
    {
        if (chamberPropertiesManager != null)
        {
            chamberPropertiesManager.deleteConnectionCheck(this);
        }
    }

    public void startNewLine()
    {
        if (chamberPropertiesManager != null)
        {
            chamberPropertiesManager.startNewLineFromConnection(this);
        }
    }
}
