using UnityEngine;

// Nothing in the program reads it yet.
public class GridSettings : MonoBehaviour
{
}
