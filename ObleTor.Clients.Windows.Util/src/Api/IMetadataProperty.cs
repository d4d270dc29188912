namespace ObleTor.Clients.Windows.Util.Api
{
    /// <summary>
    /// One metadata value of a node, as shown in the details pane.
    /// </summary>
    public interface IMetadataProperty
    {
        string DisplayName { get; }

        object DisplayValue { get; }
    }
}
