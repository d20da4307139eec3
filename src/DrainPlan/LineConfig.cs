using System;
using UnityEngine;

namespace DrainPlan
{
    /// <summary>
    /// How a run's pipes look: dash pattern, colour, thickness, number of parallel pipes and the
    /// flow arrows. Saved with the run presets as JSON.
    /// </summary>
    [Serializable]
    public class LineConfig
    {
        public LineType lineType = LineType.Default;
        public Color lineColor = Color.black;
        public float lineThickness = 2f;
        public int numberOfPipes = 1;
        public Direction direction = Direction.Downstream;
        public ArrowType arrowType = ArrowType.Default;
        public int arrowCount = 1;
        public float arrowSize = 7.5f;
    }
}
