/*
 * Read-only build and environment settings: the active build and backend, the database name and
 * update URL, and the event hub connection values.
 */
namespace ZendaTra.Core
{
	public interface IConfigurationService
	{
		AppBuildConfig BuildConfig { get; }
		BackendConfig BackendConfig { get; }
		bool UseDebugMessagesInExceptionAlerts { get; }
		string DatabaseName { get; }
		string DatabaseUpdateInfoUrl { get; }

		string EventHubBaseUrl { get; }
		string EventHubName { get; }
		string SasKeyName { get; }
		string SasKey { get; }
	}
}
