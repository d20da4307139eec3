namespace DrainPlan
{
    /// <summary>
    /// The system a run, chamber or feature belongs to. The order follows the feature panel's
    /// cycle (Auto, then Foul, Storm, Combined, Custom1-3); None is last. Auto is the default value,
    /// meaning "not chosen": a feature placed with Auto takes its style's own sewer type, and
    /// ChambersManager counts the default together with None. The names are shown to the user and
    /// used in run names such as Run_Foul_001.
    /// </summary>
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
