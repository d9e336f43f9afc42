namespace TELTATRO.Common.Logging;

/// <summary>
/// Logs the commands a program runs, and hides passwords in connection strings.
/// </summary>
public interface ICommandLogger
{
    /// <summary>
    /// Logs a command by its type name with its parameters as JSON.
    /// </summary>
    Task LogCommand<TCommand>(TCommand commandObject, bool throwExceptionOnFailure = false) where TCommand : class;

    /// <summary>
    /// Returns the connection string with its password hidden.
    /// </summary>
    string FilterConnectionString(string connectionString);
}
