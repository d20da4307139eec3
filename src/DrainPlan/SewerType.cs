namespace DrainPlan
{
    // The order follows the feature panel's cycle; None is last. Auto, the default, means "not chosen":
    // a feature placed with Auto takes its style's sewer type, and ChambersManager counts it with None.
    // The names are shown to the user and used in run names such as Run_Foul_001.
    public enum SewerType
    {
        Auto,
        Foul,
        Storm,
        Combined,
        Custom1,
        Custom2,
        Custom3,
        None,
    }
}
