using System;
using UnityEngine;

//Writes the game's log lines to the console and keeps them in DataStorage's Logs folder, one file a day.
public sealed class LoggingManager
{
    private static readonly LoggingManager _instance = new LoggingManager();
    private readonly object _fileLock = new object();
    private bool _isFirstLog = true;

    private LoggingManager() {}

    public static LoggingManager Instance
    {
        get { return _instance; }
    }

    public void debugLog(string message)
    {
        Debug.Log(message);
        KeepLine("Debug", message);
    }

    public void LogEvent(string message)
    {
        Debug.Log(message);
        KeepLine("Event", message);
    }

    public void logDebugEvent(string message)
    {
        Debug.Log(message);
        KeepLine("DebugEvent", message);
    }

    public void logError(string message)
    {
        Debug.LogError(message);
        KeepLine("Error", message);
    }

    //Called from the main thread and from background tasks, so writes to the file one at a time.
    private void KeepLine(string kind, string message)
    {
        var now = DateTime.UtcNow;
        lock (_fileLock)
        {
            DataStorage.Instance.AppendLogData(now.ToString("o") + " " + kind + ": " + message, "Log_" + now.ToString("yyyy-MM-dd") + ".txt", _isFirstLog);
            _isFirstLog = false;
        }
    }
}
