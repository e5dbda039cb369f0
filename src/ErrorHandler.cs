using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps the game's log file under PathData.LogsPathName. While initialized it listens to the
/// engine log: the first exception is written there as a crash report (DataManager's e-mail
/// description for the first exception), later ones with the short second-exception note, errors
/// as plain lines and failed asserts as soft-assert reports.
/// </summary>
public class ErrorHandler : BaseSingletonObject
{
    private const string LOG_FILE_NAME = "log.txt";

    private bool _firstExceptionReported = false;
    private bool _reporting = false;

    protected override void InitInternal()
    {
        base.InitInternal();

        _firstExceptionReported = false;
        Application.logMessageReceived += OnLogMessageReceived;
    }

    protected override void DeinitInternal()
    {
        Application.logMessageReceived -= OnLogMessageReceived;

        base.DeinitInternal();
    }

    /// <summary>
    /// Appends one time-stamped line to the log file, creating the folder if needed.
    /// </summary>
    public void AppendToLogFile(string text)
    {
        if (!Directory.Exists(DataManager.PathData.LogsPathName))
        {
            Directory.CreateDirectory(DataManager.PathData.LogsPathName);
        }

        File.AppendAllText(GetLogFilePath(), DateTime.UtcNow.ToString("u") + " " + text + Environment.NewLine);
    }

    private string GetLogFilePath()
    {
        return Path.Combine(DataManager.PathData.LogsPathName, LOG_FILE_NAME);
    }

    private void OnLogMessageReceived(string logString, string stackTrace, LogType type)
    {
        // A report that itself logs (or fails) is not reported again.
        if (_reporting || Singleton.DataManager == null || Singleton.DataViewer == null)
        {
            return;
        }
        _reporting = true;
        try
        {
            Report(logString, stackTrace, type);
        }
        finally
        {
            _reporting = false;
        }
    }

    private void Report(string logString, string stackTrace, LogType type)
    {
        DataManager.EmailDescription report = null;

        switch (type)
        {
            case LogType.Exception:
                report = _firstExceptionReported
                    ? Singleton.DataManager.GetEmailDescriptionForSecondException()
                    : Singleton.DataManager.GetEmailDescriptionForFirstException(logString, stackTrace, type);
                _firstExceptionReported = true;
                break;

            case LogType.Error:
                AppendToLogFile("Error: " + logString);
                break;

            case LogType.Assert:
                report = Singleton.DataManager.GetEmailDescriptionForSoftAssert(logString);
                break;
        }

        if (report != null)
        {
            AppendToLogFile(report.subject + " to " + report.recipient + Environment.NewLine + logString + Environment.NewLine + report.body);
        }
    }
}
