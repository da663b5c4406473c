using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Sellerix.Storage.Branching.Api.Interfaces;
using System.Threading.Tasks;

namespace Sellerix.Storage.Middleware.Middleware
{

	public class SetStorageOnApiRequestHandler
	{

		private readonly RequestDelegate _next;

		public SetStorageOnApiRequestHandler(RequestDelegate next)
		{
			_next = next;
		}

		public async Task InvokeAsync(HttpContext context, IStorageOnApiRequestHandler storageOnApiRequestHandler)
		{

			// A null context falls back to a token that never cancels.
			var ct = context?.RequestAborted ?? System.Threading.CancellationToken.None;
			// Awaited before the next step so later components see the branch version already set;
			// if the handler throws or is cancelled, the rest of the pipeline never runs.
			Storage.Version = (await storageOnApiRequestHandler.HandleAsync(ct)).BranchVersion;

			await _next.Invoke(context);

		}

	}

	public static class SetStorageOnApiRequestHandlerExtensions
	{
		/// <summary>
		/// Position in the pipeline matters: only steps registered after this one see the stored
		/// version.
		/// </summary>
		public static IApplicationBuilder UseSetStorageContextMiddleware(this IApplicationBuilder builder)
		{
			return builder.UseMiddleware<SetStorageOnApiRequestHandler>();
		}
	}

}
