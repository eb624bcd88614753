/*
 * Appends timestamped lines to a per-session log file under the local application data folder. The
 * static Instance, when set, receives every Log call; each write is queued on a task and
 * serialized by a lock.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace MFGInterop;

public sealed class LogFile
{
    public static LogFile Instance { get; set; }

    public static void Log(string message)
    {
        Instance?.LogMsg(message);
    }

    private string _sLogFileName = string.Empty;
    private bool _bDontUseLogFile = true;
    private readonly string _sAddinDisplayName = string.Empty;
    private readonly object _logFileMutex = new object();

    public LogFile(string addinDisplayName)
    {
        _sAddinDisplayName = addinDisplayName;
        InitializeLog();
    }

    private void InitializeLog()
    {
        // Log path is %LOCALAPPDATA%\Autodesk\{addin display name}\logs\Log_{currentDateTime}.log
        string logFileDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Autodesk"), _sAddinDisplayName, "logs");

        // Create the directory path if not exists
        if (!Directory.Exists(logFileDir))
        {
            try
            {
                Directory.CreateDirectory(logFileDir);
            }
            catch (Exception)
            {
            }
        }

        // The file name carries the creation time to the second. _bDontUseLogFile is cleared even
        // if CreateDirectory failed; in that case writes fail and are swallowed in LogMessage.
        _sLogFileName = Path.Combine(logFileDir, $"Log_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log");
        _bDontUseLogFile = false;
    }

    public void LogMsg(string message)
    {
        if (_bDontUseLogFile)
        {
            return;
        }

        // The timestamp is taken on the caller's thread, so it records call time rather than write
        // time.
        string msg = $"{DateTime.Now:yyyy/MM/dd HH:mm:ss} {message}";
        Task.Factory.StartNew(() =>
        {
            LogMessage(msg);
        });
    }

    private void LogMessage(string message)
    {
        try
        {
            lock (_logFileMutex)
            {
                // The file is opened in append mode and closed after each line. This happens under
                // the lock, so concurrent tasks don't interleave writes.
                using (StreamWriter sWrite = new StreamWriter(_sLogFileName, true))
                {
                    sWrite.WriteLine(message);
                }
            }
        }
        catch (Exception)
        {
            return;
        }
    }
}
