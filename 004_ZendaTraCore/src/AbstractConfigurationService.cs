using System;

namespace ZendaTra.Core
{
	/// <summary>
	/// Settings shared by every build; a platform subclass supplies the build config. Backend
	/// addresses and the SAS credentials are read from environment variables and default to a
	/// backend on this machine with a local test key.
	/// </summary>
	public abstract class AbstractConfigurationService : IConfigurationService
	{
		private const string LocalBackendUrl = "http://127.0.0.1:5080/";

		public abstract AppBuildConfig BuildConfig { get; }

		/// <summary>
		/// Develop and ReleaseDev talk to Dev, ReleaseTest to Test, the others to Prod.
		/// </summary>
		public virtual BackendConfig BackendConfig
		{
			get
			{
				switch (BuildConfig)
				{
					case AppBuildConfig.Develop:
					case AppBuildConfig.ReleaseDev:
						return BackendConfig.Dev;
					case AppBuildConfig.ReleaseTest:
						return BackendConfig.Test;
					default:
						return BackendConfig.Prod;
				}
			}
		}

		public virtual bool UseDebugMessagesInExceptionAlerts => BuildConfig == AppBuildConfig.Develop;

		/// <summary>
		/// Name of the bundled bottle database resource.
		/// </summary>
		public virtual string DatabaseName => DatabaseConstants.DefaultDatabaseName;

		public virtual string DatabaseUpdateInfoUrl => GetSetting("ZENDATRA_DATABASE_UPDATE_INFO_URL", LocalBackendUrl + "database/update-info");

		/// <summary>
		/// Ends with a slash, since the event hub name is appended directly.
		/// </summary>
		public virtual string EventHubBaseUrl => GetSetting("ZENDATRA_EVENT_HUB_BASE_URL", LocalBackendUrl + "eventhub/");

		public virtual string EventHubName => GetSetting("ZENDATRA_EVENT_HUB_NAME", "events");

		public virtual string SasKeyName => GetSetting("ZENDATRA_SAS_KEY_NAME", "send");

		public virtual string SasKey => GetSetting("ZENDATRA_SAS_KEY", "local-test-key");

		protected virtual string GetSetting(string name, string defaultValue)
		{
			var value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}
	}
}
