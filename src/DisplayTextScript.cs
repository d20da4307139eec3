using UnityEngine;
using TMPro;

/// <summary>
/// Sets text on a TextMeshProUGUI on the same object; calls made before Start do nothing.
/// </summary>
public class DisplayTextScript : MonoBehaviour
{
    private TextMeshProUGUI display_text = null;

    // Start is called before the first frame update
    void Start()
    {
        display_text = gameObject.GetComponent<TextMeshProUGUI>();
    }

    public void SetDisplayText(string text){
        if (display_text != null)
        {
            display_text.text = text;
        }
    }
}
