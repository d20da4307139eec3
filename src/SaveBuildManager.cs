using System;
using UnityEngine;

namespace SaveBuildManagerNamespace
{
    /// <summary>
    /// Builds the drawing-file JSON of single objects (chambers, pipe segments, pipe labels). The same
    /// strings are stored in undo payloads and written by SaveManager, so they must be deterministic.
    /// </summary>
    public class SaveBuildManager : MonoBehaviour
    {
        public static SaveBuildManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Debug.LogWarning("[SaveBuildManager] A second instance was found; the newest one is used.");
            }
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// A chamber (or Aco point) as a DataModels.DotInfo JSON string, including its objTag.
        /// useCurrentData true takes the live state as it is on screen, including a selection
        /// highlight; false takes the committed state.
        /// </summary>
        public string SaveDotToJson(GameObject dot, bool useCurrentData)
        {
            throw new NotImplementedException("SaveBuildManager.SaveDotToJson is issue 8.");
        }

        /// <summary>A pipe segment as a DataModels.LineInfo JSON string, including its code.</summary>
        public string SaveLineToJson(lineController line)
        {
            throw new NotImplementedException("SaveBuildManager.SaveLineToJson is issue 8.");
        }

        /// <summary>A pipe label as a JSON string.</summary>
        public string SaveDefectToJson(DefectScript defect)
        {
            throw new NotImplementedException("SaveBuildManager.SaveDefectToJson is issue 8.");
        }
    }
}
