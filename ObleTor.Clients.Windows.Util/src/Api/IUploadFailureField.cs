namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// How to display the field in the browser.
    /// </summary>
    public enum UploadFailureFieldType
    {
        /// <summary>Stay cheked out.</summary>
        LeaveAsCheckedOut = 0,

        /// <summary>Force new version.</summary>
        SubmitAsMajor = 1,

        /// <summary>True when the user enters their own changelog message</summary>
        LogMessage = 2
    }

    /// <summary>
    /// A field that appears in an upload failure page in the Windows Client.
    /// Used to ask the user about whether they want to:
    /// - force submit
    /// - leave document checked out
    /// </summary>
    public interface IUploadFailureField
    {
        string Title { get; }

        /// <summary>
        /// Enum values are numbered explicitly, so new kinds should take new numbers instead of
        /// reusing these.
        /// </summary>
        UploadFailureFieldType FieldType { get; set; }

        /// <summary>
        /// Typed as object, so callers must cast it to the type that matches FieldType.
        /// </summary>
        object Value { get; set; }
    }
}
