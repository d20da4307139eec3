namespace DrainPlan
{
    /// <summary>
    /// The flow-arrow shape of a pipe. The line properties panel cycles through the values in this
    /// order (Enum.GetValues), and shows one sprite per value.
    /// </summary>
    public enum ArrowType
    {
        Default,
        Double,
        Solid,
    }
}
