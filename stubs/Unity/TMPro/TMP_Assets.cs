// Stand-in for the TextMeshPro package (the font asset as plain data): written for this project, not Unity's code.
using UnityEngine;

namespace TMPro
{
    public class TMP_Asset : ScriptableObject { }

    public class TMP_FontAsset : TMP_Asset { }
}
