namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Behaviour options for the <see cref="MapViewClipper.ChangeGeometryOrder(ChangeOrder)" />
    /// </summary>
    public enum ChangeOrder
    {
        /// <summary>
        /// Take no action
        /// </summary>
        Unknown,

        /// <summary>
        /// Moves the MetaData forward in the Z order,
        /// one position with each call.
        /// </summary>
        Forward,

        /// <summary>
        /// Moves the MetaDataItem to the foreground, in
        /// front of all other MetaDataItems.
        /// </summary>
        Front,

        /// <summary>
        /// Moves the MetaData backwards in the Z order,
        /// one position with each call.
        /// </summary>
        Backward,

        /// <summary>
        /// Moves the MetaData to the background, behind
        /// all other MetaDataItems.
        /// </summary>
        Back
    }
}
