namespace DrainPlan
{
    /// <summary>
    /// Every node style a chamber, feature or point can take. The names are a contract: they are
    /// parsed for the MH_/IC_ prefixes and the _Filled/_Outline variants, shown to the user, used as
    /// preset and legend keys, and style buttons are named after them. None is first so that an
    /// unset field means "no style".
    /// </summary>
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
