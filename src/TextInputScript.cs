using TMPro;
using UnityEngine;

/// <summary>
/// On a dimension's text input ("Dimension" tag): fits the label to its text.
/// </summary>
public class TextInputScript : MonoBehaviour
{
    /// <summary>Room around the text inside the label.</summary>
    public Vector2 padding = new Vector2(4f, 2f);

    private TMP_InputField input;

    private void Awake()
    {
        input = GetComponent<TMP_InputField>();
    }

    /// <summary>Resizes the label's rect (and its background) to the text's preferred size.</summary>
    public void UpdateSize()
    {
        TMP_Text text = input.textComponent;
        ((RectTransform)transform).sizeDelta = new Vector2(text.preferredWidth + padding.x, text.preferredHeight + padding.y);
    }
}
