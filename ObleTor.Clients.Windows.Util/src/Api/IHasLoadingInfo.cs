/*
 * Declares two interfaces that expose load state, one of them with progress.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
    public interface IHasLoadingInfo
    {
        ILoadingInfo LoadingInfo { get; }
    }

    public interface IHasLoadingInfoWithProgress
    {
        ILoadingInfoWithProgress LoadingInfo { get; }
    }
}
