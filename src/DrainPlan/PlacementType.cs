namespace DrainPlan
{
    // DrainageTool places nothing while its placementType is None.
    public enum PlacementType
    {
        None,
        Chamber,
        /// <summary>A feature (gully, SVP, Aco...); after it, the run continues in line mode.</summary>
        Feature,
        /// <summary>A septic tank or soakaway; no pipe is drawn to it.</summary>
        Tank,
        /// <summary>Line mode: bends are placed as invisible 250 mm points.</summary>
        Line,
        Blind,
        /// <summary>Combine mode: the run joins an existing chamber or tank.</summary>
        Combine,
    }
}
