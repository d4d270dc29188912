namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// Delegate for handling the <see cref="ISimpleClient.OpenExternally"/> and <see cref="ISimpleClient.ShowPreview"/> events.
    /// </summary>
    /// <param name="node">The node passed to the event.</param>
    public delegate void NodeDelegate(INode node);
}
