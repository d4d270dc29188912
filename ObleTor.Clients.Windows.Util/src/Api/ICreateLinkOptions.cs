namespace ObleTor.Clients.Windows.Util.Api
{
    public interface ICreateLinkOptions
    {
        /// <summary>
        /// Returns the options to their default values.
        /// </summary>
        void Reset();

        long LinkExpiryDays { get; set; }
        long PasswordUsageLimit { get; set; }

        string AuthLevel { get; set; }

        /// <summary>
        /// Should user be sent email when file is downloaded.
        /// </summary>
        bool NotifyLinkCreatorOnDownload { get; set; }

        /// <summary>
        /// Leave at 0 for no timeout. Don't set negative values
        /// </summary>
        long ExpiresInSecondsFromNow { get; set; }
        long ProtectedLoginLimit { get; set; }
    }
}
