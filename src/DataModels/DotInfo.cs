using System;

namespace DataModels
{
    /// <summary>
    /// A chamber (dot) as written to JSON by SaveBuildManager.SaveDotToJson for saving and undo.
    /// Only the fields read back so far are declared; JsonUtility ignores the others.
    /// </summary>
    [Serializable]
    public class DotInfo
    {
        /// <summary>The chamber object's tag, e.g. "Chamber" or "Aco".</summary>
        public string objTag;
    }
}
