using UnityEngine;

// Only held in fields so far.
public class RawImageInput : MonoBehaviour
{
}
