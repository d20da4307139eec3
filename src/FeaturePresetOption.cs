/*
 * A preset button for one drain style. Init links it to a toolbar, labels it with the enum name,
 * and makes its button start that style's feature.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FeaturePresetOption : MonoBehaviour
{
    [Header("Feature Style (set in Inspector)")]
    public DrainPlan.DrainStyle selectedStyle;

    [Header("UI References")]
    public Image icon;
    public TextMeshProUGUI nameLabel;
    public Button startButton;

    private DrainsToolbar toolbar;

    public void Init(DrainsToolbar tb)
    {
        toolbar = tb;
        RefreshUI();

        if (startButton != null)
        {
            // Clearing first means repeated Init calls leave one listener. selectedStyle is read
            // at click time, so later changes take effect, though the label updates only through
            // RefreshUI.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(() => toolbar.StartFeature(selectedStyle));
        }
    }

    public void RefreshUI()
    {
        if (nameLabel != null)
            nameLabel.text = selectedStyle.ToString();
    }
}
