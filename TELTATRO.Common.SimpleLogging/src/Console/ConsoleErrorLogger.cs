/*
 * Re-exposes the shared console error logger in this namespace, passing the debug-output flag
 * straight to its base.
 */
using TELTATRO.Common.Logging.Shared;

namespace TELTATRO.Common.SimpleLogging.Console;

public class ConsoleErrorLogger : TELTATRO.Common.Logging.Shared.ConsoleErrorLogger
{
    public ConsoleErrorLogger(bool shouldWriteToDebugWithSerilog = false) : base(shouldWriteToDebugWithSerilog)
    {
    }
}
