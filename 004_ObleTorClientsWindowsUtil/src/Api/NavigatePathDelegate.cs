namespace ObleTor.Clients.Windows.Util.Api
{
    using ObleTor.Clients.Windows.Util.Nodes;

    /// <summary>
    /// Signature of ISimpleClient.NavigatePath. It receives the NodePath to show.
    /// </summary>
    public delegate void NavigatePathDelegate(NodePath path);
}
