using System;

namespace DataModels
{
    /// <summary>
    /// A pipe segment as written to JSON by SaveBuildManager.SaveLineToJson for saving and undo.
    /// Only the fields read back so far are declared; JsonUtility ignores the others.
    /// </summary>
    [Serializable]
    public class LineInfo
    {
        /// <summary>The line's unique code (lineController.code).</summary>
        public string code;
    }
}
