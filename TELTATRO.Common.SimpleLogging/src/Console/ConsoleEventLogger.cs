/*
 * Re-exposes the shared console event logger in this namespace, marked obsolete so callers get a
 * compile warning steering error logging elsewhere; the debug-output flag passes straight to the
 * base constructor.
 */
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using System;
using Console = System.Console;
using TELTATRO.Common.Logging.Shared;

namespace TELTATRO.Common.SimpleLogging.Console;

[Obsolete("Use ConsoleErrorLogger **if** you need error logging.  For logging Domain Events, keep using this.  This message will self-destruct after some months")]
public class ConsoleEventLogger : TELTATRO.Common.Logging.Shared.ConsoleEventLogger
{
    public ConsoleEventLogger(bool shouldWriteToDebugWithSerilog = false) : base(shouldWriteToDebugWithSerilog)
    {
    }
}
