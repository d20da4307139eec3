namespace DrainPlan
{
    // The line properties panel cycles through these in this order and shows one sprite each.
    public enum ArrowType
    {
        Default,
        Double,
        Solid,
    }
}
