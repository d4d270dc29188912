using System.ComponentModel;

namespace ObleTor.Clients.Windows.Util.Api
{
    public interface ICreateLinkAction : INotifyPropertyChanged
    {
        bool AllowLinkWithoutLogin { get; }
        bool AllowLinkWithoutLimit { get; }
        bool AllowLinkWithoutTimeout { get; }
        bool AllowLinkNotifyCreatorOnDownload { get; }
        string Name { get; }
        string Icon { get; }
        /// <summary>
        /// Read after Execute; ErrorMessage explains a failed run.
        /// </summary>
        ILink Result { get; }
        /// <summary>
        /// This method considers that it could require user interaction.
        /// </summary>
        void Execute();
        ICreateLinkOptions CreateLinkOptions { get; }
        /// <summary>
        /// To control behaviour based on error cause (for example ServerCallFailed).
        /// </summary>
        string ErrorMessage { get; }
    }
}
