/*
 * Drives one entry in the run preset list, which is either bound to a preset or acts as the button
 * for creating a new one. Init and InitCreateNew set the mode and rewire the buttons to
 * DrainsToolbar callbacks. RefreshUI repaints the label and icon tint from the preset, and the
 * hover handlers strengthen the shadow while the pointer is over the entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RunPresetOption : MonoBehaviour
{
    public enum PresetOptionMode
    {
        Preset,
        CreateNew
    }

    [Header("Data")]
    public DrainPlan.RunPreset presetData;
    public PresetOptionMode mode;

    [Header("UI References")]
    public Image icon; // Running Icon / Plus Icon
    public TextMeshProUGUI nameLabel; // RunPresetName
    public Button startButton; // Button that starts run
    public Button editButton; // Button that opens edit menu
    public Shadow shadowEffect;

    private DrainsToolbar drainsToolbar;

    //initiates the run preset option as a preset with an icon, name, and start + edit buttons
    public void Init(DrainsToolbar toolbar, DrainPlan.RunPreset preset)
    {
        drainsToolbar = toolbar;
        presetData = preset;
        mode = PresetOptionMode.Preset;

        RefreshUI();

        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
            // Listeners are cleared first so re-initialising a reused entry does not stack
            // callbacks; the lambda reads presetData at click time, so it follows later changes to
            // the field.
            startButton.onClick.AddListener(()=> drainsToolbar.StartRunFromPreset(presetData));
        }
        if (editButton != null)
        {
            editButton.gameObject.SetActive(true);
            editButton.onClick.RemoveAllListeners();
            editButton.onClick.AddListener(() => drainsToolbar.EditRunPreset(presetData, this));
        }

    }
    //initiates the preset option as a create new button
    public void InitCreateNew(DrainsToolbar toolbar, Sprite createIcon)
    {
        drainsToolbar = toolbar;
        presetData = null;
        mode = PresetOptionMode.CreateNew;

        if(nameLabel != null)
            nameLabel.text = "Create New Preset";

        if(icon != null)
        {
            icon.sprite = createIcon;
            icon.color = Color.white;
            SetShadowEffectColor(Color.white);
        }
        if(startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(() => drainsToolbar.CreateNewCustomPreset());
        }
        if (editButton != null)
            editButton.gameObject.SetActive(false);
    }

    public void RefreshUI()
    {
        // Create-new entries keep their fixed label and icon, so repainting applies only to bound
        // presets.
        if (mode != PresetOptionMode.Preset || presetData == null) return;

        if(nameLabel != null)
            nameLabel.text = presetData.presetName;
        if(icon != null)
        {
            icon.color = presetData.lineConfig.lineColor;
            SetShadowEffectColor(presetData.lineConfig.lineColor);
        }
    }

    public void OnNewRunBttnHover()
    {
        if (shadowEffect == null) return;

        // The create-new entry's shadow reaches further on hover, 1.4 against 1.2 for a preset.
        setShadowEffect(0.25f, (mode == PresetOptionMode.CreateNew) ? 1.4f : 1.2f);
    }

    public void OnNewRunBttnHoverExit()
    {
        if (shadowEffect == null) return;

        // Returns to the resting alpha 0.085 and offset 1 that SetShadowEffectColor applies.
        setShadowEffect(0.085f, 1f);
    }

    private void setShadowEffect(float alpha, float effectDistance)
    {
        // Only alpha changes, so the shadow keeps the tint taken from the preset colour.
        Color newCol = shadowEffect.effectColor;
        newCol.a = alpha;
        shadowEffect.effectColor = newCol;
        shadowEffect.effectDistance = new Vector2(effectDistance, -effectDistance);
    }

    private void SetShadowEffectColor(Color targetCol)
    {
        if (shadowEffect == null) return;

        // The tint follows the given colour, but alpha is forced to the faint resting value.
        targetCol.a = 0.085f;
        shadowEffect.effectColor = targetCol;

        shadowEffect.effectDistance = new Vector2(1, -1);
    }
}
