/*
 * Handler type for ISimpleClient.NavigatePath, given the NodePath to navigate to.
 */
namespace ObleTor.Clients.Windows.Util.Api
{

    public delegate void NavigatePathDelegate(NodePath path);
}
