/*
 * Holds the branch version that the middleware sets for the request in flight.
 */
namespace Sellerix.Storage.Server;

public static class Storage
{
    private static readonly AsyncLocal<string> _version = new();

    /// <summary>
    /// Flows with the async context, so only the steps called after it is set, within the same
    /// request, see it.
    /// </summary>
    public static string Version
    {
        get => _version.Value;
        set => _version.Value = value;
    }
}
