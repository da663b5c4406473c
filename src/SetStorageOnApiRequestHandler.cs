/*
 * Per request, awaits the injected handler with the request's abort token, copies its branch
 * version into Server.Storage.Version, then calls the next component.
 */
using Microsoft.AspNetCore.Http;
using Sellerix.Storage.Branching.Api.Interfaces;

namespace Sellerix.Storage.Middleware.Middleware;

public class SetStorageOnApiRequestHandler
{
    private readonly RequestDelegate _next;
    
    public SetStorageOnApiRequestHandler(RequestDelegate next)
    {
        _next = next;
    }

    /// <summary>
    /// The handler is an InvokeAsync parameter, so it is resolved per request rather than held by
    /// this once-built instance.
    /// </summary>
    public async Task InvokeAsync(HttpContext context, IStorageOnApiRequestHandler storageOnApiRequestHandler)
    {
        // A null context falls back to a token that never cancels.
        var token = context?.RequestAborted ?? CancellationToken.None;

        // Awaited before the next step so later components see the branch version already set;
        // if the handler throws or is cancelled, the rest of the pipeline never runs.
        var result = await storageOnApiRequestHandler.HandleAsync(token);
        
        // Set before _next so downstream components see this version.
        Server.Storage.Version = result.BranchVersion;
        
        await _next(context);
    }
}
