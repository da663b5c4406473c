/*
 * Adds the middleware on a UseWhen branch that runs only for matching paths and then rejoins the
 * main pipeline.
 */
using Microsoft.AspNetCore.Builder;

namespace Sellerix.Storage.Middleware.Middleware;

public static class SetStorageOnApiRequestHandlerExtensions
{
    /// <summary>
    /// Matched as a case-insensitive substring anywhere in the path, so "/api/Operations/1" and
    /// "/operationsx" both qualify.
    /// </summary>
    private const string OperationsPath = "/operations";


    /// <summary>
    /// Sets up storage on API request handling middleware
    /// and only works for requests whose path contains "/operations"
    /// Position in the pipeline matters: only steps registered after this one see the stored
    /// version.
    /// </summary>
    public static IApplicationBuilder UseSetStorageContextMiddleware(this IApplicationBuilder builder)
        => builder.UseWhen(
            context => context.Request.Path
                .ToString()
                .Contains(OperationsPath, StringComparison.InvariantCultureIgnoreCase),
            appBuilder => appBuilder.UseMiddleware<SetStorageOnApiRequestHandler>());
}
