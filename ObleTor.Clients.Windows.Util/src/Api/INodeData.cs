namespace ObleTor.Clients.Windows.Util.Api
{
    using System.IO;
    using System.Windows;

    /// <summary>
    /// Loading is reported with progress, so the data may not be ready yet. Check HasStream before
    /// reading Stream.
    /// </summary>
    public interface INodeData : IHasLoadingInfoWithProgress, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>The hash of the data, used for verification.</summary>
        string DataHash { get; }

        /// <summary>A reference to the content's stream.</summary>
        Stream Stream { get; set; }

        /// <summary> Used to determine if the stream exists </summary>
        bool HasStream { get; }
    }
}
