/*
 * Kinds of search an INode reports, where NotSpecified is zero, the default.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
public enum SearchType
{
    NotSpecified, Local, Server, Node
}
}
