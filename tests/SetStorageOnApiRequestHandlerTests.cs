/*
 * Tests the storage-context middleware by building a one-request pipeline per test: the
 * middleware, then a final step that records whether it ran and what Storage.Version it saw. A
 * shared TestHandler, registered as a singleton, captures the token it receives and can be made to
 * throw. Each test sends one path and checks the handler, the final step and Storage.Version.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.Storage.Branching.Api.Interfaces;
using Sellerix.Storage.Middleware.Middleware;
using Sellerix.Storage.Server;
using Xunit;

public class SetStorageOnApiRequestHandlerTests
{
    private class TestHandler : IStorageOnApiRequestHandler
    {
        public bool Throws;
        public CancellationToken? Token;

        public Task<StorageOnApiRequestResult> HandleAsync(CancellationToken cancellationToken)
        {
            Token = cancellationToken;
            if (Throws) throw new InvalidOperationException("handler failed");
            return Task.FromResult(new StorageOnApiRequestResult("b42"));
        }
    }

    /// <summary>
    /// Send registers this same instance, so tests set Throws and read Token directly on it.
    /// </summary>
    private readonly TestHandler _handler = new();
    private readonly CancellationTokenSource _aborted = new();
    private bool _lastRan;
    private string _lastSaw;

    // Builds the pipeline as an app does and sends one request through it.
    private Task Send(string path)
    {
        var services = new ServiceCollection()
            .AddSingleton<IStorageOnApiRequestHandler>(_handler)
            .BuildServiceProvider();
        var app = new ApplicationBuilder(services);
        app.UseSetStorageContextMiddleware();
        app.Run(_ => { _lastRan = true; _lastSaw = Storage.Version; return Task.CompletedTask; });
        // RequestServices lets the middleware resolve the handler, and RequestAborted lets a test
        // check that the handler got the request's abort token.
        var context = new DefaultHttpContext { RequestServices = services, RequestAborted = _aborted.Token };
        context.Request.Path = path;
        return app.Build()(context);
    }

    [Fact]
    public async Task OperationsRequestStoresHandlersVersionForLaterSteps()
    {
        await Send("/api/Operations/1");

        Assert.Equal("b42", _lastSaw);
        Assert.Equal(_aborted.Token, _handler.Token);
        Assert.Null(Storage.Version); // the caller, before the middleware, does not see it
    }

    [Fact]
    public async Task OtherRequestSkipsHandlerAndGoesOn()
    {
        await Send("/api/health");

        Assert.Null(_handler.Token);
        Assert.True(_lastRan);
        Assert.Null(_lastSaw);
    }

    [Fact]
    public async Task ThrowingHandlerStopsThePipeline()
    {
        _handler.Throws = true;

        // "/operations", like "/api/Operations/1", reaches the handler, so its exception leaves
        // Send and the final step never runs.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Send("/operations"));
        Assert.False(_lastRan);
    }
}
