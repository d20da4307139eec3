namespace DrainPlan
{
    public enum PreviewUpdateType
    {
        /// <summary>Chamber ghost, line and arrow.</summary>
        Full,
        /// <summary>Line material and the parallel pipe lanes.</summary>
        LineOnly,
        /// <summary>Ghost sprite, size and colour.</summary>
        ChamberOnly,
        /// <summary>Flow arrow only.</summary>
        ArrowOnly,
    }
}
