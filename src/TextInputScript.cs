using System;
using TMPro;
using UnityEngine;

/// <summary>
/// On a dimension's text input ("Dimension" tag): fits the label to its text.
/// </summary>
public class TextInputScript : MonoBehaviour
{
    private TMP_InputField input;

    private void Awake()
    {
        input = GetComponent<TMP_InputField>();
    }

    /// <summary>Resizes the label's rect (and its background) to the text's preferred size.</summary>
    public void UpdateSize()
    {
        throw new NotImplementedException("TextInputScript.UpdateSize is issue 11.");
    }
}
