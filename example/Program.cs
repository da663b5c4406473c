// The example host: a web app that runs the middleware and answers with the version it sees.
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Middleware.Middleware;
using Sellerix.Storage.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<IStorageOnApiRequestHandler, HeaderBranchHandler>();

var app = builder.Build();
app.UseSetStorageContextMiddleware();
app.Run(context => context.Response.WriteAsync(Storage.Version ?? "none"));
app.Run();

// The caller's handler: the request's X-Branch-Version header is its branch version.
public class HeaderBranchHandler(IHttpContextAccessor accessor) : IStorageOnApiRequestHandler
{
    public Task<StorageOnApiRequestResult> HandleAsync(CancellationToken cancellationToken)
        => Task.FromResult(new StorageOnApiRequestResult(accessor.HttpContext.Request.Headers["X-Branch-Version"].ToString()));
}
