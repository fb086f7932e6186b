namespace PelsaVik.Redlining.Contracts.Resources
{
    /// <summary>
    /// Numeric values are fixed; the status is written by name through StringEnumConverter.
    /// </summary>
    public enum AssignmentStatus
    {
        Unassigned = 0,
        Assigned = 1,
        InProgress = 2,
        Completed = 3,
        Closed = 4,
        Archived = 5,
        /// <summary>Open to anyone: not assigned, or declined by its assignee.</summary>
        Available = 6
    }
}
