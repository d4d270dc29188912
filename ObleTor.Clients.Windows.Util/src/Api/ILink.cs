namespace ObleTor.Clients.Windows.Util.Api
{
    public interface ILink
    {
        string Name { get; }
        string Token { get; }
        string EmailText { get;}
        /// <summary>
        /// Link template with token
        /// </summary>
        string FullUrl { get; }
    }
}
