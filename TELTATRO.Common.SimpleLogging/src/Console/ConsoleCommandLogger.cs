using TELTATRO.Common.Logging;
using TELTATRO.Common.SimpleLogging.Helpers;
using Newtonsoft.Json;
using Serilog;
using System.Reflection;
using System.Threading.Tasks;

namespace TELTATRO.Common.SimpleLogging.Console;

public class ConsoleCommandLogger : ICommandLogger
{
    private readonly Serilog.Core.Logger _logger;

    public ConsoleCommandLogger() 
    { 
        _logger = new Serilog.LoggerConfiguration()
            .WriteTo.Console()
            .CreateLogger();
    }

    public Task LogCommand<TCommand>(TCommand commandObject, bool throwExceptionOnFailure = false) where TCommand : class
    {
        // Named from the compile-time type argument, not from the runtime type of commandObject.
        var commandName = typeof(TCommand).GetTypeInfo().Name;
        // Newtonsoft writes a null command as the text null.
        string parameters = JsonConvert.SerializeObject(commandObject);
        
        _logger.Information("COMMAND {CommandName}, parameters={Parameters}", commandName, parameters);
        
        return Task.CompletedTask;
    }

    public string FilterConnectionString(string connectionString)
    {
        // Table Names are prefixed with characters defining the database type - ie [SQLI-1234567], and there is a possibilty
        // that a Password will contain SQLI, so we split with the platform char length to be safer when filtering the password.
        string filteredConnectionString;
        // connectionString must not be null. Sql is tested before MySql, so a string containing
        // both goes through the Sql branch.
        if (connectionString.Contains(ConnectionStringKeywords.Sql))
        {
            filteredConnectionString = connectionString.Split(ConnectionStringKeywords.Sql)[1];
        }
        else if (connectionString.Contains(ConnectionStringKeywords.MySql))
        {
            filteredConnectionString = connectionString.Split(ConnectionStringKeywords.MySql)[1];
        }
        else
        {
            // Understorm-222: Don't include a not operator here.  When the filteredConnectionString is empty, it should hit this return!
            return connectionString;
        }

        // The password is the text after the first keyword, up to the next ';'.
        var password = filteredConnectionString.Split(';')[0];

        // string.Replace throws on an empty search value, so an empty password returns the input
        // unchanged.
        if (string.IsNullOrEmpty(password))
        {
            return connectionString;
        }

        // Every occurrence of the password text is replaced, anywhere in the string.
        return connectionString.Replace(password, ConnectionStringKeywords.HideChars);
    }
}
