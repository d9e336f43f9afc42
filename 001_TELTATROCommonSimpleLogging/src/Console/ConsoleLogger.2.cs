#region Using

using Serilog;
using Serilog.Events;

#endregion

namespace TELTATRO.Common.SimpleLogging.Console
{
  public partial class ConsoleLogger : ILogger
  {
    /// <summary>
    /// The Serilog logger is only created when the flag is set.
    /// </summary>
    public ConsoleLogger(bool shouldWriteToDebugWithSerilog = false)
    {
      // if debug specified, create the debug logger.
      if (shouldWriteToDebugWithSerilog)
        _logger = new LoggerConfiguration()
                     .MinimumLevel.Debug()
                     .WriteTo.Console()
                     .WriteTo.Debug()
                     .CreateLogger();
    }

    public void Write(LogEvent logEvent)
    {
      // Without the Serilog logger, every event prints as rendered text regardless of level; the
      // Serilog path drops Verbose events.
      if (_logger == null)
        System.Console.WriteLine(logEvent.RenderMessage());
      else
        _logger.Write(logEvent);
    }
  }
}
