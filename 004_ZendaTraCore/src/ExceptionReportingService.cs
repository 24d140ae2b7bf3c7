using System;
using System.Threading.Tasks;
using MvvmCross.Platform;
using QuasaDex.Misc.Core.Alerts;

namespace ZendaTra.Core
{
    /// <summary>
    /// Writes each reported exception with its call site to the error trace; builds with debug
    /// messages also show it in an alert when asked to.
    /// </summary>
    public class ExceptionReportingService : IExceptionReportingService
    {
        private const string MvxTagTrace = "ExceptionReportingService";

        private readonly INMAlertService _alertService;
        private readonly IConfigurationService _configurationService;

        public ExceptionReportingService(INMAlertService alertService, IConfigurationService configurationService)
        {
            _alertService = alertService;
            _configurationService = configurationService;
        }

        public void ReportException(Exception exception, bool showAsAlert = true, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            Mvx.TaggedError(MvxTagTrace, "{0} in {1} ({2}:{3}): {4}", exception.GetType().Name, memberName, sourceFilePath, sourceLineNumber, exception.Message);

            if (showAsAlert && _configurationService.UseDebugMessagesInExceptionAlerts)
            {
                _alertService.ShowInfoAlert(exception.GetType().Name, exception.Message, "OK");
            }
        }

        public Task ReportExceptionAsync(Exception exception, bool showAsAlert = true, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            ReportException(exception, showAsAlert, memberName, sourceFilePath, sourceLineNumber);
            return Task.CompletedTask;
        }
    }
}
