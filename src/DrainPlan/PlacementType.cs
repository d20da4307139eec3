namespace DrainPlan
{
    /// <summary>
    /// What a click on the drawing places. None (the default) means no drainage placement is
    /// active; DrainageTool does nothing while its placementType is None.
    /// </summary>
    public enum PlacementType
    {
        None,
        /// <summary>Chambers joined by pipes, one per click.</summary>
        Chamber,
        /// <summary>A feature (gully, SVP, Aco...); after it, the run continues in line mode.</summary>
        Feature,
        /// <summary>A septic tank or soakaway; no pipe is drawn to it.</summary>
        Tank,
        /// <summary>Line mode: bends are placed as invisible 250 mm points.</summary>
        Line,
        /// <summary>A blind connection onto an existing pipe.</summary>
        Blind,
        /// <summary>Combine mode: the run joins an existing chamber or tank.</summary>
        Combine,
    }
}
