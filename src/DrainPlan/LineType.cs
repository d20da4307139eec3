namespace DrainPlan
{
    /// <summary>
    /// The dash pattern of a pipe. None (a line controller's initial value) means no pattern
    /// material has been applied; Hybrid is the dash-dot pattern. The names are shown in the
    /// drainage bar and used in legend keys.
    /// </summary>
    public enum LineType
    {
        None,
        Default,
        Dashed,
        Dotted,
        Hybrid,
    }
}
