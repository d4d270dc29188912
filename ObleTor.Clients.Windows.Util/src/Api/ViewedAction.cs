namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// Used to indicate what action should be taken when a node is viewed.
    /// </summary>
    /// <remarks>
    /// Right now, the value indicates whether additional post-view actions
    /// should be ignored as no, the user has been warned about OpenWith
    /// behaviors and should have them honored.  In the latter case, whether
    /// or not to actually open in the default editor depends on the view context.
    /// Don't open if it's a single-click, to preview data.
    /// </remarks>
    public enum ViewedAction
    {
        /// <summary>
        /// Indicates a simple view.
        /// </summary>
        NODE_VIEWED = 0,

        /// <summary>
        /// Indicates that a preview email compose should be opened.
        /// </summary>
        NODE_VIEWED_WITH_EMAIL,

        /// <summary>
        /// Indicates that the node should be opened in its default view program.
        /// </summary>
        NODE_VIEWED_WITH_OPEN_IN,

        /// <summary>
        /// Indicates that the preview email is a security issue and needs
        /// to be acknowledged.
        /// </summary>
        NODE_VIEWED_WITH_EMAIL_WARN,

        /// <summary>
        /// Indicates that opening in default is a security issue and needs to be acknowleged.
        /// </summary>
        NODE_VIEWED_WITH_OPEN_IN_WARN
    }
}
