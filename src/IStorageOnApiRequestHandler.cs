/*
 * What the middleware awaits per request. Nothing here implements it: the app that uses the
 * middleware registers its own in DI.
 */
namespace Sellerix.Storage.Branching.Api.Interfaces;

public interface IStorageOnApiRequestHandler
{
    Task<StorageOnApiRequestResult> HandleAsync(CancellationToken cancellationToken);
}

public record StorageOnApiRequestResult(string BranchVersion);
