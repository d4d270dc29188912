/*
 * One user or group entry, and IsGroup tells which kind it is.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
public interface IUserOrGroup
{
    long Id { get; }

    string Email { get; }

    bool IsGroup { get; }

    string Name { get; }
}
}
