namespace Astralia.Formations
{
    /// <summary>
    /// List of static formation positions.
    /// </summary>
    public enum FormationPosition
    {
        /// <summary>
        /// Front is zero, so an unset position reads as Front.
        /// </summary>
        Front,
        Back,
        Left,
        Right,
        Center,
    }

    /// <summary>
    /// List of formation types.
    /// </summary>
    public enum FormationType
    {
        /// <summary>
        /// Line is zero, so it is the default type.
        /// </summary>
        Line,
        Circle,
    }
}
