namespace DrainPlan
{
    // The names are a contract: parsed for the MH_/IC_ prefixes and _Filled/_Outline variants, shown to
    // the user, used as preset and legend keys and as style button names. None first: unset means no style.
    public enum DrainStyle
    {
        None,

        // Manholes
        MH_Square_Filled,
        MH_Circle_Filled,
        MH_Triangle_Filled,
        MH_Square_Outline,
        MH_Circle_Outline,
        MH_Triangle_Outline,

        // Inspection chambers
        IC_Square_Filled,
        IC_Circle_Filled,
        IC_Rect_Filled,
        IC_Square_Outline,
        IC_Circle_Outline,
        IC_Rect_Outline,

        // Features
        SinkGully,
        Gully,
        Aco,
        SVP,
        RWP,
        HydroBrake,
        Interceptor,
        RoddingEye,
        Outfall,

        // Tanks
        SepticTank,
        Soakaway,

        // Points and fittings
        Point,
        Node,
        WC,
        SK,
        Toilet,
        Sink,

        // Manhole ring parts
        InnerCircle,
        OuterCircle,
    }
}
