namespace TrueSuite.Data
{
    /// <summary>
    /// Default is 0, so an unset value means an icon not yet downloaded; reordering changes the
    /// stored numbers.
    /// </summary>
    public enum ShortcutIconType : uint
    {
        /// <summary>
        /// For identifying an icon has not been downloaded yet
        /// </summary>
        Default,

        /// <summary>
        /// For identifying an icon is a pre-defined icon.
        /// </summary>
        PreDefined,


        /// <summary>
        /// For identifying an icon is a downloaded icon.
        /// </summary>
        DownLoaded,

        /// <summary>
        /// For identifying an icon is a user selected icon.
        /// </summary>
        UserSelected
    };
}
