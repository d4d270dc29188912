namespace ObleTor.Clients.Windows.Util.Api
{
    using System.Collections;
    using System.Collections.Specialized;

    /// <summary>
    /// The children of a node: a list that raises collection changes as it fills and refreshes,
    /// with the loading state of the list itself.
    /// </summary>
    public interface INodeList : IList, INotifyCollectionChanged, IHasLoadingInfo
    {
    }
}
