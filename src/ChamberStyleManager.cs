/*
 * Holds two matching sets of sprites assigned in the inspector, one for drawing drain items and
 * one for UI icons, and maps a DrainStyle to the right one. GetSpriteForStyle picks the sprite
 * pair for a style, then uses its flag to choose the UI or the drawing member. GetUISpriteByName
 * searches only the UI set, by asset name. Both methods only read the fields and nothing in the
 * class assigns them, so any sprite not set in the inspector comes back as null.
 */
using UnityEngine;
using DrainPlan;

public class ChamberStyleManager : MonoBehaviour
{
    #region Manholes
    /// <summary>
    /// Manhole sprites for drawing. Each has a UI twin below, which GetSpriteForStyle returns
    /// instead when useUIIcon is true.
    /// </summary>
    [Header("Manholes (MH)")]
    public Sprite MH_Square_Filled;
    public Sprite MH_Circle_Filled;
    public Sprite MH_Triangle_Filled;
    public Sprite MH_Square_Outline;
    public Sprite MH_Circle_Outline;
    public Sprite MH_Triangle_Outline;
    [Space(10)]
    public Sprite MH_InnerCircle;
    public Sprite MH_OuterCircle;
    #endregion

    #region Inspection Chambers
    /// <summary>
    /// Inspection chamber sprites. Here the third shape is a rectangle rather than a triangle, and
    /// there are no inner or outer circle variants.
    /// </summary>
    [Header("Inspection Chambers (IC)")]
    public Sprite IC_Square_Filled;
    public Sprite IC_Circle_Filled;
    public Sprite IC_Rect_Filled;
    public Sprite IC_Square_Outline;
    public Sprite IC_Circle_Outline;
    public Sprite IC_Rect_Outline;
    #endregion

    #region Features
    /// <summary>
    /// Each feature sprite answers exactly one DrainStyle member of the same name.
    /// </summary>
    [Header("Features")]
    public Sprite Gully;
    public Sprite SinkGully;
    public Sprite RWP;
    public Sprite SVP;
    public Sprite Outfall;
    public Sprite Aco;
    public Sprite RoddingEye;
    public Sprite HydroBrake;
    public Sprite Interceptor;
    public Sprite SepticTank;
    public Sprite Soakaway;
    #endregion

    #region Misc
    [Header("Misc")]
    public Sprite Point;
    public Sprite Node;
    /// <summary>
    /// Sink and Toilet have their own sprites, while the SK and WC styles fall back to Point.
    /// </summary>
    public Sprite Sink;
    public Sprite Toilet;

    #endregion
    #region UI Icons
    /// <summary>
    /// UI twins of the drawing sprites above, one for each. These are the only fields
    /// GetUISpriteByName searches.
    /// </summary>
    [Header("UI Icons")]
    public Sprite UI_MH_Square_Filled;
    public Sprite UI_MH_Circle_Filled;
    public Sprite UI_MH_Triangle_Filled;
    public Sprite UI_MH_Square_Outline;
    public Sprite UI_MH_Circle_Outline;
    public Sprite UI_MH_Triangle_Outline;
    public Sprite UI_MH_InnerCircle;
    public Sprite UI_MH_OuterCircle;

    public Sprite UI_IC_Square_Filled;
    public Sprite UI_IC_Circle_Filled;
    public Sprite UI_IC_Rect_Filled;
    public Sprite UI_IC_Square_Outline;
    public Sprite UI_IC_Circle_Outline;
    public Sprite UI_IC_Rect_Outline;

    public Sprite UI_Gully;
    public Sprite UI_SinkGully;
    public Sprite UI_RWP;
    public Sprite UI_SVP;
    public Sprite UI_Outfall;
    public Sprite UI_Aco;
    public Sprite UI_RoddingEye;
    public Sprite UI_HydroBrake;
    public Sprite UI_Interceptor;
    public Sprite UI_SepticTank;
    public Sprite UI_Soakaway;

    public Sprite UI_Point;
    public Sprite UI_Node;
    public Sprite UI_Sink;
    public Sprite UI_Toilet;
    #endregion

    #region Sprite Accessors
    /// <summary>
    /// Returns the sprite for style from the UI set when useUIIcon is true, otherwise from the
    /// drawing set. Each case picks a same-named pair of fields; for example, DrainStyle.RWP with
    /// useUIIcon true gives UI_RWP. A null result means either that the style is not listed here or
    /// that the chosen field was left unassigned, and a caller cannot tell the two apart.
    /// </summary>
    public Sprite GetSpriteForStyle(DrainStyle style, bool useUIIcon = false)
    {
        switch (style)
        {
            // MH
            case DrainStyle.MH_Square_Filled: return useUIIcon ? UI_MH_Square_Filled : MH_Square_Filled;
            case DrainStyle.MH_Circle_Filled: return useUIIcon ? UI_MH_Circle_Filled : MH_Circle_Filled;
            case DrainStyle.MH_Triangle_Filled: return useUIIcon ? UI_MH_Triangle_Filled : MH_Triangle_Filled;
            case DrainStyle.MH_Square_Outline: return useUIIcon ? UI_MH_Square_Outline : MH_Square_Outline;
            case DrainStyle.MH_Circle_Outline: return useUIIcon ? UI_MH_Circle_Outline : MH_Circle_Outline;
            case DrainStyle.MH_Triangle_Outline: return useUIIcon ? UI_MH_Triangle_Outline : MH_Triangle_Outline;
            case DrainStyle.InnerCircle: return useUIIcon ? UI_MH_InnerCircle : MH_InnerCircle;
            case DrainStyle.OuterCircle: return useUIIcon ? UI_MH_OuterCircle : MH_OuterCircle;

            // IC
            case DrainStyle.IC_Square_Filled: return useUIIcon ? UI_IC_Square_Filled : IC_Square_Filled;
            case DrainStyle.IC_Circle_Filled: return useUIIcon ? UI_IC_Circle_Filled : IC_Circle_Filled;
            case DrainStyle.IC_Rect_Filled: return useUIIcon ? UI_IC_Rect_Filled : IC_Rect_Filled;
            case DrainStyle.IC_Square_Outline: return useUIIcon ? UI_IC_Square_Outline : IC_Square_Outline;
            case DrainStyle.IC_Circle_Outline: return useUIIcon ? UI_IC_Circle_Outline : IC_Circle_Outline;
            case DrainStyle.IC_Rect_Outline: return useUIIcon ? UI_IC_Rect_Outline : IC_Rect_Outline;

            // Features
            case DrainStyle.Gully: return useUIIcon ? UI_Gully : Gully;
            case DrainStyle.SinkGully: return useUIIcon ? UI_SinkGully : SinkGully;
            case DrainStyle.RWP: return useUIIcon ? UI_RWP : RWP;
            case DrainStyle.SVP: return useUIIcon ? UI_SVP : SVP;
            case DrainStyle.Outfall: return useUIIcon ? UI_Outfall : Outfall;
            case DrainStyle.Aco: return useUIIcon ? UI_Aco : Aco;
            case DrainStyle.RoddingEye: return useUIIcon ? UI_RoddingEye : RoddingEye;
            case DrainStyle.HydroBrake: return useUIIcon ? UI_HydroBrake : HydroBrake;
            case DrainStyle.Interceptor: return useUIIcon ? UI_Interceptor : Interceptor;
            case DrainStyle.SepticTank: return useUIIcon ? UI_SepticTank : SepticTank;
            case DrainStyle.Soakaway: return useUIIcon ? UI_Soakaway : Soakaway;

            // Misc
            case DrainStyle.SK:
            case DrainStyle.WC:
            case DrainStyle.Point:
            case DrainStyle.None:
                return useUIIcon ? UI_Point : Point;
            case DrainStyle.Node: return useUIIcon ? UI_Node : Node;
            case DrainStyle.Sink: return useUIIcon ? UI_Sink : Sink;
            case DrainStyle.Toilet: return useUIIcon ? UI_Toilet : Toilet;

            // Fallback
            default: return null;
        }
    }

    /// <summary>
    /// Finds a UI sprite whose asset name equals spriteName. Fields are checked in declaration
    /// order and the first match is returned, so if two fields hold sprites with the same name, the
    /// earlier one wins. The match is exact and case-sensitive because string == compares
    /// ordinally. Drawing sprites are never searched, so a drawing sprite's name returns null
    /// unless a UI sprite shares it.
    /// </summary>
    public Sprite GetUISpriteByName(string spriteName)
    {
        // Null or empty input returns null before any comparison is made.
        if (string.IsNullOrEmpty(spriteName)) return null;

        // The ?. operator skips a null field: its name becomes null, which never equals the
        // non-empty spriteName.
        if (UI_MH_Square_Filled?.name == spriteName) return UI_MH_Square_Filled;
        if (UI_MH_Circle_Filled?.name == spriteName) return UI_MH_Circle_Filled;
        if (UI_MH_Triangle_Filled?.name == spriteName) return UI_MH_Triangle_Filled;
        if (UI_MH_Square_Outline?.name == spriteName) return UI_MH_Square_Outline;
        if (UI_MH_Circle_Outline?.name == spriteName) return UI_MH_Circle_Outline;
        if (UI_MH_Triangle_Outline?.name == spriteName) return UI_MH_Triangle_Outline;
        if (UI_MH_InnerCircle?.name == spriteName) return UI_MH_InnerCircle;
        if (UI_MH_OuterCircle?.name == spriteName) return UI_MH_OuterCircle;

        if (UI_IC_Square_Filled?.name == spriteName) return UI_IC_Square_Filled;
        if (UI_IC_Circle_Filled?.name == spriteName) return UI_IC_Circle_Filled;
        if (UI_IC_Rect_Filled?.name == spriteName) return UI_IC_Rect_Filled;
        if (UI_IC_Square_Outline?.name == spriteName) return UI_IC_Square_Outline;
        if (UI_IC_Circle_Outline?.name == spriteName) return UI_IC_Circle_Outline;
        if (UI_IC_Rect_Outline?.name == spriteName) return UI_IC_Rect_Outline;

        if (UI_Gully?.name == spriteName) return UI_Gully;
        if (UI_SinkGully?.name == spriteName) return UI_SinkGully;
        if (UI_RWP?.name == spriteName) return UI_RWP;
        if (UI_SVP?.name == spriteName) return UI_SVP;
        if (UI_Outfall?.name == spriteName) return UI_Outfall;
        if (UI_Aco?.name == spriteName) return UI_Aco;
        if (UI_RoddingEye?.name == spriteName) return UI_RoddingEye;
        if (UI_HydroBrake?.name == spriteName) return UI_HydroBrake;
        if (UI_Interceptor?.name == spriteName) return UI_Interceptor;
        if (UI_SepticTank?.name == spriteName) return UI_SepticTank;
        if (UI_Soakaway?.name == spriteName) return UI_Soakaway;

        if (UI_Point?.name == spriteName) return UI_Point;
        if (UI_Node?.name == spriteName) return UI_Node;
        if (UI_Sink?.name == spriteName) return UI_Sink;
        if (UI_Toilet?.name == spriteName) return UI_Toilet;

        return null; // Not found
    }
    #endregion
}
