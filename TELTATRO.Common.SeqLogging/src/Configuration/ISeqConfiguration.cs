/*
 * Contract for the settings a Seq logger reads: server address, API key, module prefix and run
 * environment.
 */
namespace TELTATRO.Common.SeqLogging.Configuration;

public interface ISeqConfiguration
{
    string SeqUrl { get; set; }
    
    string AppNamespacePrefix { get; set; }
    
    string RunEnvironment { get; set; }
    
    string APIKey { get; set; }

    bool HasRunEnvironment();

    string GetRunEnvironmentLogValue(bool addFormatting = false);
}
