namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// ILoadingInfo exposes basic information on the state of the load of the module/document.
    /// </summary>
    public interface ILoadingInfo
    {
        bool IsLoading { get; }
        bool IsLoaded { get; }
        /// <summary>
        /// When HasError is true, ErrorMessage gives the reason.
        /// </summary>
        bool HasError { get;}
        string ErrorMessage { get; }
    }

    public interface ILoadingInfoWithProgress : ILoadingInfo
    {
        /// <summary>
        /// Progress runs from 0 to 100 as a percentage, not from 0 to 1.
        /// </summary>
        float Progress { get; } //number 0 to 100
    }
}
