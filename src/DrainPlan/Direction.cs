namespace DrainPlan
{
    /// <summary>
    /// Which way a pipe's flow arrows point: Downstream along the drawing direction of the run,
    /// Upstream turned 180 degrees, Both one each way, None no direction. The names are shown in
    /// the drainage bar.
    /// </summary>
    public enum Direction
    {
        None,
        Downstream,
        Upstream,
        Both,
    }
}
