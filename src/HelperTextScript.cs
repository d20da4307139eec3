/*
 * Builds a horizontal bar of key-hint prompts under HelpTextParent, each an instantiated prefab
 * that shows an icon sprite beside a label, laid out left to right. AddHelpText replaces the whole
 * bar; ClearHelpTexts can first push the shown icon/label pairs onto a stack, so
 * RestorePreviousHelpPrompts can later pop them and rebuild that bar. SetTheme swaps the prefab
 * and the colours that highlighting uses. HighlightPrompt finds a live prompt by sprite name and
 * tints and outlines it through a coroutine, either briefly or until the next unhighlight. The
 * active flag gates adding and clearing, and a string key records which context last claimed the
 * bar.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class HelperTextScript : MonoBehaviour
{
    #region Prefabs & Themes
    [Header("Prefabs")]
    public GameObject HelpTextPrefab_Default;
    public GameObject HelpTextPrefab_Edit;
    /// <summary>
    /// Prefab that AddHelpText instantiates; while it is null, AddHelpText falls back to
    /// HelpTextPrefab_Default.
    /// </summary>
    private GameObject activeHelpTextPrefab;
    /// <summary>
    /// Read by HighlightPromptClick to pick the highlight colours.
    /// </summary>
    private HelpTextTheme currentTheme = HelpTextTheme.Default;
    public enum HelpTextTheme { Default, Edit }
    #endregion

    [Header("Active Texts")]
    public List<GameObject> HelpTexts = new List<GameObject>();

    [Header("Parents")]
    public Transform HelpTextParent;

    [Header("Sprites")]
    public Sprite LeftMouseButton;
    public Sprite RightMouseButton;
    public Sprite MiddleMouseButton;
    public Sprite ArrowButtons;
    public Sprite EnterKey;
    public Sprite DeleteKey;
    public Sprite SpaceBar;
    public Sprite ControlKey;
    public Sprite CKey;
    public Sprite Rkey;
    public Sprite Duplicate;
    public Sprite Shift;
    public Sprite RotateKey;
    public Sprite Pkey;
    public Sprite LKey;
    public Sprite tabKey;

    [Header("Override")]
    public bool active = true;

    [Header("Colours")]
    public Color SelectedCol;
    /// <summary>
    /// Background colour restored on prompts by UnHighlightAll and at the end of a click highlight.
    /// </summary>
    public Color DefaultCol;
    /// <summary>
    /// Kept as a field because AddHelpText sets it per sprite and CalculatePromptSize reads it for
    /// the same prompt.
    /// </summary>
    float IconSpacing = 2;

    /// <summary>
    /// Saved bars, each a list of (sprite, label) pairs in display order, with the latest saved bar
    /// on top.
    /// </summary>
    private Stack<List<KeyValuePair<Sprite, string>>> previousHelpStates = new Stack<List<KeyValuePair<Sprite, string>>>();

    private string currentContextKey = "";

    void Start()
    {
        active = true;

        // Fills the prefab only if SetTheme has not already chosen one before Start ran.
        if (activeHelpTextPrefab == null && HelpTextPrefab_Default != null)
        {
            activeHelpTextPrefab = HelpTextPrefab_Default;
        }
    }
    #region Themes
    /// <summary>
    /// The Edit theme leaves existing prompts in place, so they keep the old prefab until the next
    /// AddHelpText; the Default theme also clears the bar without saving it.
    /// </summary>
    public void SetTheme(HelpTextTheme theme)
    {
        currentTheme = theme;

        if (theme == HelpTextTheme.Edit)
        {
            activeHelpTextPrefab = HelpTextPrefab_Edit;

            // Uses the colour of an Image on this object when one exists, otherwise a fixed
            // colour.
            DefaultCol = GetComponent<Image>() ? GetComponent<Image>().color : new Color32(15, 23, 42, 255);
            SelectedCol = new Color32(27, 35, 53, 255);
        }
        else
        {
            activeHelpTextPrefab = HelpTextPrefab_Default;

            DefaultCol = Color.white;
            SelectedCol = new Color32(236, 236, 236, 255);

            ClearHelpTexts(false);
        }
    }
    #endregion

    #region Instantiate HelpTexts
    /// <summary>
    /// Each pair becomes one prompt placed at a running x position; the previous bar is cleared
    /// without being saved. For example, if the first prompt is 60 wide, the second starts at 5 +
    /// 60 + 5 = 70.
    /// </summary>
    public void AddHelpText(params KeyValuePair<Sprite, string>[] iconTextPairs)
    {
        if (!active)
        {
            return;
        }

        ClearHelpTexts(false);

        float currentXPosition = 5;

        float yPosition = 0;

        foreach (var pair in iconTextPairs)
        {
            GameObject helpTextInstance = Instantiate(activeHelpTextPrefab != null ? activeHelpTextPrefab : HelpTextPrefab_Default, HelpTextParent);
            helpTextInstance.name = "HelpText";

            Button button = helpTextInstance.GetComponent<Button>();
            // Relies on the prefab root having a Button whose target graphic is the icon Image.
            Image icon = button.targetGraphic as Image;
            icon.sprite = pair.Key;

            TextMeshProUGUI helpText = helpTextInstance.GetComponentInChildren<TextMeshProUGUI>();
            helpText.text = pair.Value;

            // Reset for every prompt so that a wider spacing chosen for the previous sprite does
            // not carry over.
            IconSpacing = 2;

            // Sprites are matched by asset name, so a renamed sprite drops to the final branch:
            // 15x15 with spacing 2.
            if (icon.sprite.name == "SpaceBar")
            {
                icon.rectTransform.sizeDelta = new Vector2(34, 18);
                IconSpacing = 5;
            }
            else if (icon.sprite.name == "ArrowKeys")
            {
                icon.rectTransform.sizeDelta = new Vector2(18, 18);
            }
            else if (icon.sprite.name == "Duplicate")
            {
                icon.rectTransform.sizeDelta = new Vector2(33, 14);
            }
            else if (icon.sprite.name == "DeleteKey" || icon.sprite.name == "Tab")
            {
                icon.rectTransform.sizeDelta = new Vector2(18, 15);
                IconSpacing = 5;
            }
            else if (icon.sprite.name == "LMB_Icon" ||
                     icon.sprite.name == "RMB_Icon" ||
                     icon.sprite.name == "MMB_Icon")
            {
                icon.rectTransform.sizeDelta = new Vector2(15, 15);
                IconSpacing = 5;
            }
            else if (icon.sprite.name == "RotateKey" || icon.sprite.name == "ShiftKey")
            {
                icon.rectTransform.sizeDelta = new Vector2(22, 15);
                IconSpacing = 5;
            }
            else
            {
                icon.rectTransform.sizeDelta = new Vector2(15, 15);
            }

            RectTransform rectTransform = helpTextInstance.GetComponent<RectTransform>();
            // Puts the icon IconSpacing units in from the prompt's left edge.
            icon.rectTransform.anchoredPosition = new Vector2(IconSpacing, 0);

            // Must run after the icon size and IconSpacing are final, since CalculatePromptSize
            // reads both.
            rectTransform.sizeDelta = CalculatePromptSize(icon.gameObject, helpText);

            // A left-middle anchor and pivot make localPosition.x the prompt's left edge, so
            // currentXPosition can advance from edge to edge.
            rectTransform.anchorMax = rectTransform.anchorMin = new Vector2(0, 0.5f);
            rectTransform.pivot = new Vector2(0, 0.5f);

            rectTransform.localPosition = new Vector3(currentXPosition, yPosition, 0);
            HelpTexts.Add(helpTextInstance);

            // Places the label just past the icon; for the space bar this is 34 + 5 = 39.
            helpText.rectTransform.anchoredPosition = new Vector2(icon.rectTransform.sizeDelta.x + IconSpacing, 0);

            currentXPosition += rectTransform.rect.width + 5;
        }
    }

    #endregion
    #region Control HelpTexts
    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old objects stay children of
    /// HelpTextParent until then, while the list is emptied at once.
    /// </summary>
    public void ClearHelpTexts(bool saveState = true)
    {
        if (!active)
        {
            return;
        }

        if (saveState)
        {
            SaveCurrentHelpState();
        }

        foreach (var helpText in HelpTexts)
        {
            if (helpText != null)
            {
                Destroy(helpText);
            }
        }
        HelpTexts.Clear();
    }

    /// <summary>
    /// An empty bar pushes nothing. Saving twice without a restore pushes the same bar twice.
    /// </summary>
    public void SaveCurrentHelpState()
    {
        if (HelpTexts.Count == 0)
        {
            return;
        }

        List<KeyValuePair<Sprite, string>> currentState = new List<KeyValuePair<Sprite, string>>();

        foreach (var helpText in HelpTexts)
        {
            if (helpText == null) continue;

            Button button = helpText.GetComponent<Button>();
            Image icon = button.targetGraphic as Image;
            TextMeshProUGUI text = helpText.GetComponentInChildren<TextMeshProUGUI>();

            if (icon != null && text != null)
            {
                currentState.Add(new KeyValuePair<Sprite, string>(icon.sprite, text.text));
            }
        }

        previousHelpStates.Push(currentState);
    }

    /// <summary>
    /// Does nothing when no state is saved. The bar being replaced is not pushed, so repeated
    /// restores walk back through the stack.
    /// </summary>
    public void RestorePreviousHelpPrompts()
    {
        if (previousHelpStates.Count == 0) return;

        List<KeyValuePair<Sprite, string>> previousState = previousHelpStates.Pop();

        ClearHelpTexts(saveState: false);
        AddHelpText(previousState.ToArray());
    }

    public void ClearSavedStates()
    {
        previousHelpStates.Clear();
    }
    #endregion

    #region Highlight/Unhighlight
    /// <summary>
    /// Walks the parent's children rather than HelpTexts, so it also resets prompts still waiting
    /// to be destroyed; a child without an outline or Image has only the parts it has reset.
    /// </summary>
    public void UnHighlightAll()
    {
        foreach (Transform child in HelpTextParent.transform)
        {
            var outline = child.GetComponent<CustomOutline>();
            Image image = child.GetComponent<Image>();

            if (outline != null)
            {
                outline.enabled = false;
                outline.effectColor = new Color(0, 0, 0, 0f);
            }

            if (image != null)
            {
                image.color = DefaultCol;
            }
        }
    }

    public void HighlightPrompt(Sprite promptIcon, bool click = true)
    {
        // A coroutine cannot be started on an inactive object, so this returns early.
        if (!gameObject.activeSelf)
            return;

        UnHighlightAll();

        // Searches the live hints, not the parent's children, which still hold a replaced bar's
        // hints until their destroy at the end of the frame.
        foreach (Transform child in HelpTexts.Where(h => h != null).Select(h => h.transform))
        {
            Button button = child.GetComponent<Button>();
            Image icon = button.targetGraphic as Image;

            // Matching by sprite name means a different sprite asset with the same name also
            // matches; only the first match is highlighted.
            if (icon != null && icon.sprite.name == promptIcon.name)
            {
                StartCoroutine(HighlightPromptClick(child.gameObject, click));
                break;
            }
        }
    }

    /// <summary>
    /// With click set, the highlight lasts 0.1 seconds and then reverts; without it, the highlight
    /// stays until UnHighlightAll runs, for example from the next HighlightPrompt.
    /// </summary>
    private IEnumerator HighlightPromptClick(GameObject prompt, bool click)
    {
        if (!gameObject.activeSelf || prompt == null)
        {
            yield break;
        }

        CustomOutline outline = prompt.GetComponent<CustomOutline>();
        Image promptImage = prompt.GetComponent<Image>();

        if (outline == null || promptImage == null)
        {
            yield break;
        }

        bool isEditTheme = currentTheme == HelpTextTheme.Edit;
        Color outlineColour = isEditTheme ? new Color(0.35f, 0.55f, 1f, 0.6f) : new Color(0.2f, 0.2f, 0.2f, 0.4f);
        Color imageColour = isEditTheme ? new Color(0.25f, 0.35f, 0.55f, 1f) : new Color(0.9f, 0.9f, 0.9f, 1f);

        outline.enabled = true;
        outline.effectColor = outlineColour;
        promptImage.color = imageColour;

        if (click)
        {
            yield return new WaitForSeconds(0.1f);

            // The bar may be replaced during the wait; Unity's overloaded null check treats a
            // destroyed prompt as null, so the revert is skipped.
            if (prompt != null && outline != null)
            {
                outline.enabled = false;
                outline.effectColor = new Color(0, 0, 0, 0f);
                promptImage.color = DefaultCol;
            }
        }
    }
    #endregion

    /// <summary>
    /// Width is icon width + IconSpacing + preferred text width + 7 padding, with a fixed height of
    /// 20.5. For example, a mouse icon gives 15 + 5 + 40 (text) + 7 = 67.
    /// </summary>
    private Vector2 CalculatePromptSize(GameObject icon, TextMeshProUGUI text)
    {
        float padding = 7;
        float iconWidth = icon.GetComponent<RectTransform>().sizeDelta.x + IconSpacing;

        // Rebuilds the text mesh so the preferred width reflects the label assigned earlier in
        // this frame.
        text.ForceMeshUpdate();
        float textWidth = text.GetPreferredValues().x;

        return new Vector2(iconWidth + textWidth + padding, 20.5f);
    }


    #region Context

    /// <summary>
    /// An ordinal string comparison against the key last given to SetContext.
    /// </summary>
    public bool IsContextActive(string key)
    {
        return currentContextKey == key;
    }

    public void SetContext(string key)
    {
        currentContextKey = key;
    }
    #endregion
}
