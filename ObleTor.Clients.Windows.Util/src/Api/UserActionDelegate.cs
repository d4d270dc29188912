namespace ObleTor.Clients.Windows.Util.Api
{
    using ObleTor.Clients.Windows.Util.Api.UserActions;

    /// <summary>
    /// Delegate for handling the user action events of <see cref="ISimpleClient"/>.
    /// </summary>
    /// <param name="action">The user action passed to the event.</param>
    public delegate void UserActionDelegate(IUserAction action);
}
