using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace InstInterface
{
  /// <summary>
  ///     Static class for write log and debug info.
  /// </summary>
  public static class Logger
  {
    public enum MessageStatus
    {
      None = 0,
      Debug,
      Warning,
      Error
    }
    private static CultureInfo mFormatProvider;
    private static string mFilePath;
    /// <summary>
    ///     Synchronize object.
    /// </summary>
    private static readonly object SyncRoot = new object();
    
    private static int mProcessId;
    
    private static string mLogPath;
    /// <summary>
    ///     Process id for write logs.
    ///     This propery is not readonly, because of the logic of setup logic of the Windows Installer services  
    /// </summary>
    public static int ProcessId { [MethodImpl(MethodImplOptions.NoInlining)]
    get { return mProcessId; } [MethodImpl(MethodImplOptions.NoInlining)]
    set { mProcessId = value; } }
    /// <summary>
    ///    Path to log file.
    /// </summary>
    public static string LogPath { [MethodImpl(MethodImplOptions.NoInlining)]
    get { return mLogPath; } [MethodImpl(MethodImplOptions.NoInlining)]
    set { mLogPath = value; } }
    /// <summary>
    ///     Write message to logile.
    /// </summary>
    /// <param name="message">Message to log.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Write(string message)
    {
      Write(message, MessageStatus.None);
    }
    /// <summary>
    ///     Write message to logile.
    /// </summary>
    /// <param name="message">Message to log.</param>
    /// <param name="status">Status of the log message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Write(string message, MessageStatus status)
    {
      lock(SyncRoot)    // Syncronize write log
      {
        {    // Write log 
          {
            // Select the log file path
            var logFile = (string.IsNullOrEmpty(LogPath)?mFilePath:LogPath);
            // Try to save data to file
            try
            {
              using(var sw = new StreamWriter(logFile, true))
              {    var stamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.ff",mFormatProvider) + " " + ProcessId.ToString() + " ";
                  switch(status)
                  {
                  case MessageStatus.Debug:
                  stamp += "D: ";
                  break;
                  case MessageStatus.Warning:
                  stamp += "W: ";
                  break;
                  case MessageStatus.Error:
                  stamp += "E: ";
                  break;
                  default:
                  stamp += ": ";
                  break;
                  }
                //Write message
                  sw.WriteLine(stamp + " " + message.Replace("\r\n", " ").Replace('\n', ' '));
              }
            } catch
            {
              // ignored
            }
          }
        }
      }
      
      
    }
    /// <summary>
    ///     Write warning message to logfile.
    /// </summary>
    /// <param name="message">Message to log.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteW(string message)
    {
      Write(message, MessageStatus.Warning);
    }
    /// <summary>
    ///     Write error message to logfile.
    /// </summary>
    /// <param name="message">Message to log.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void WriteE(string message)
    {
      Write(message, MessageStatus.Error);
    }
    /// <summary>
    ///     Write message to logile.
    /// </summary>
    /// <param name="message">Message to log.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ToLog(string message)
    {
      Write(message, MessageStatus.None);
    }
    /// <summary>
    ///     Write message to logile.
    /// </summary>
    /// <param name="message">Message to log.</param>
    /// <param name="status">Status of the log message.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ToLog(string message, MessageStatus status)
    {
      Write(message, status);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    static Logger()
    {
      mFilePath = "InstallerLog.txt";
      mFormatProvider = new CultureInfo("ru-RU");
    }
  }
}
