/*
 * Line style of a run preset; its arrow defaults (one downstream default arrow of size 7.5) match
 * those of ArrowLineRenderer.
 */
using System;
using UnityEngine;

namespace DrainPlan
{
    // Saved with the run presets as JSON.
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
