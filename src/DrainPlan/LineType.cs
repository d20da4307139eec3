namespace DrainPlan
{
    // None (a line controller's initial value): no pattern material applied yet. Hybrid is dash-dot.
    // The names are shown in the drainage bar and used in legend keys.
    public enum LineType
    {
        None,
        Default,
        Dashed,
        Dotted,
        Hybrid,
    }
}
