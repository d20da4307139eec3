namespace DrainPlan
{
    // Downstream follows the run's drawing direction. The names are shown in the drainage bar.
    public enum Direction
    {
        None,
        Downstream,
        Upstream,
        Both,
    }
}
