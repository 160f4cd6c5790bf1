namespace EltaTo.Media.Generic
{
    /// <summary>
    /// Role a person has in a title.
    /// </summary>
    public enum ParticipantKind : int
    {
        /// <summary>
        /// Not a role: a filter value that takes participants of every kind.
        /// </summary>
        Any = -1,
        Unknown = 0,
        Actor = 1,
        Director = 2,
        Producer = 3,
        ExecutiveProducer = 4,
        Creator = 5,
        Writer = 6,
        Artist = 7
    }
}
