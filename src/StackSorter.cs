using UnityEngine;
using UnityEngine.UI;

// ContentParent holds the rows shown under the field while the toggle is on. The style editor adds
// the heights of the active rows when it stacks the fields.
public class StackSorter : MonoBehaviour
{
    public GameObject ContentParent;

    private Toggle toggle;

    private void Awake()
    {
        toggle = GetComponent<Toggle>();
    }

    private void OnEnable()
    {
        if (toggle == null) return;
        toggle.onValueChanged.AddListener(OnToggleChanged);
        OnToggleChanged(toggle.isOn);
    }

    private void OnDisable()
    {
        if (toggle != null) toggle.onValueChanged.RemoveListener(OnToggleChanged);
    }

    private void OnToggleChanged(bool isOn)
    {
        if (ContentParent != null) ContentParent.SetActive(isOn);
    }
}
