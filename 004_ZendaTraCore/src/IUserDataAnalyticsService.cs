/*
 * An analytics wrapper: initialise it, read or toggle the user's opt-in, and log events with
 * string parameters or screen views.
 */
using System.Collections.Generic;

namespace ZendaTra.Core
{
	public interface IUserDataAnalyticsService
	{
		void Initialize();

		bool GetUserDataAnalyticsEnabled();

		void SetUserDataAnalyticsEnabled(
			bool enabled
		);

		void LogEvent(
			string category,
			IDictionary<string, string> parameters
		);

		void LogScreenView(
			string screenName
		);
	}
}
