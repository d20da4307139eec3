/*
 * Records which top menu is open, with None meaning no menu is open.
 */
using UnityEngine;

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
