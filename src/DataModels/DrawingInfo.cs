using System;
using System.Collections.Generic;
using UnityEngine;

namespace DataModels
{
    // A .drainage file. Each object is the save data its own class (or SaveBuildManager) gives, in its
    // parent's local space.
    [Serializable]
    public class DrawingInfo
    {
        public string drawingName;
        /// <summary>DrawingManager.GridSize: the grid's squares up the sheet.</summary>
        public float gridSize;

        public List<DotInfo> dots = new List<DotInfo>();
        public List<LineInfo> lines = new List<LineInfo>();
        public List<LabelInfo> labels = new List<LabelInfo>();

        /// <summary>Squares, circles and placed assets.</summary>
        public List<ShapeScript.ShapeData> shapes = new List<ShapeScript.ShapeData>();
        public List<LineDrawController.LineShapeData> freeLines = new List<LineDrawController.LineShapeData>();
        public List<TextBoxScript.TextBoxData> textBoxes = new List<TextBoxScript.TextBoxData>();
        public List<LineGenerator.PlotData> plots = new List<LineGenerator.PlotData>();
        public List<DimensionScript.DimensionData> dimensions = new List<DimensionScript.DimensionData>();
        public List<RoadScript.RoadData> roads = new List<RoadScript.RoadData>();

        public LegendScript.LegendSaveData legend;
        public List<TitleBlockInfo> titleBlock = new List<TitleBlockInfo>();
        /// <summary>The custom reference image; no image when imagePng is empty.</summary>
        public OverlayInfo overlay;
    }

    /// <summary>One title block row (TitleBlockScript.ImportBlock's arguments).</summary>
    [Serializable]
    public class TitleBlockInfo
    {
        public string header;
        public string content;
        /// <summary>Both fields were empty: header and content are the placeholder texts.</summary>
        public bool isPlaceholder;
    }

    [Serializable]
    public class OverlayInfo
    {
        /// <summary>The image as PNG, base64.</summary>
        public string imagePng;
        public Vector3 scale;
        public Vector3 rotation;
        public Vector2 uvXY;
        public Vector2 uvWH;
        /// <summary>GetBgRectSize: left, top, right, bottom insets.</summary>
        public Vector4 bgRect;
    }
}
