/*
 * Base for the database services: each call to GetDb opens a new DataContext, with lazy loading
 * off unless requested. Save writes a context's pending changes and, on failure, logs the error
 * without showing it in the UI and rethrows it.
 */
using System.Threading.Tasks;
using System.Data.Entity;

using BelsaRio.InherentViscosity.Core.Services;
using BelsaRio.InherentViscosity.Data.Contexts;

namespace BelsaRio.InherentViscosity.Infrastructure.Services
{
	public abstract class DbService
	{
		protected readonly ILoggingService loggingService;

		public DbService(ILoggingService loggingService)
		{
			this.loggingService = loggingService;
		}

		protected DataContext GetDb(bool enableLazyLoading = false)
		{
			var result = new DataContext();
			result.Configuration.LazyLoadingEnabled = enableLazyLoading;

			return result;
		}

		protected virtual async Task Save(DataContext db)
		{
			try
			{
				await db.SaveChangesAsync();
			}
			catch (System.Exception ex)
			{
				// Logged, then passed on, so no caller goes on as if the data were saved.
				this.loggingService.LogError(ex, logToUI: false);
				throw;
			}
		}
	}
}
