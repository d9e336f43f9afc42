using Serilog;
using Serilog.Events;
using System;
using Console = System.Console;

namespace TELTATRO.Common.SimpleLogging.Console;

public partial class ConsoleLogger : Serilog.ILogger
{
    private readonly Serilog.Core.Logger _logger;

    public ConsoleLogger(bool shouldWriteToDebugWithSerilog = false)
    {
        // Without the flag no Serilog logger is built here, and Write falls back to the plain
        // console.
        if (shouldWriteToDebugWithSerilog)
        {
            _logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console()
            .WriteTo.Debug()
            .CreateLogger();
        }
    }

    public void Write(LogEvent logEvent)
    {
        // RenderMessage gives only the message text, without level, timestamp or exception.
        // Without the Serilog logger, every event prints as rendered text regardless of level; the
        // Serilog path drops Verbose events.
        if(_logger == null)
        {
            System.Console.WriteLine(logEvent.RenderMessage());
        }
        else
        {
            _logger.Write(logEvent);
        }
    }
}
