/*
 * Declares callback delegate types: one receives a message box result, one receives a node.
 */
using System.Windows;

namespace ObleTor.Clients.Windows.Util.Api
{
    public delegate void DialogResultDelegate(MessageBoxResult result);

    public delegate void CreateNewLibraryDelegate(INode node);
}
