/*
 * Reports exceptions, optionally as an alert, in a sync form and an async form. The three
 * caller-info parameters are filled in automatically from the call site, so callers pass only the
 * exception and, if wanted, the alert flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ZendaTra.Core
{
	public interface IExceptionReportingService
	{
		void ReportException(
			Exception exception,
			bool showAsAlert = true,
			[CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0
		);

		Task ReportExceptionAsync(
			Exception exception,
			bool showAsAlert = true,
			[CallerMemberName] string memberName = "",
            [CallerFilePath] string sourceFilePath = "",
            [CallerLineNumber] int sourceLineNumber = 0
		);
	}
}
