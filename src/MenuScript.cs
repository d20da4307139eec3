using UnityEngine;

/// <summary>
/// Tracks which drop-down menu of the navigation bar is open.
/// </summary>
public class MenuScript : MonoBehaviour
{
    public enum MenuType
    {
        None,
        File,
        Edit,
        View,
        Help,
    }

    public MenuType activeMenu = MenuType.None;
}
