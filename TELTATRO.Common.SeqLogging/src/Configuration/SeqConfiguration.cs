/*
 * Holds Seq connection settings and turns the free-text run environment into a short code for log
 * output. An unset or empty environment yields an empty string.
 */
namespace TELTATRO.Common.SeqLogging.Configuration;

public class SeqConfiguration : ISeqConfiguration
{
    public string SeqUrl { get; set; }
    public string AppNamespacePrefix { get; set; }
    public string RunEnvironment { get; set; }
    public string APIKey { get; set; }
    
    public bool HasRunEnvironment()
    {
        return !string.IsNullOrEmpty(RunEnvironment);
    }

    public string GetRunEnvironmentLogValue(bool addFormatting = false)
    {
       if (!this.HasRunEnvironment())
           return "";

       // Matching ignores case, but unknown values pass through in their original case.
       // "Production" with formatting gives "|:P:|", while "QA" gives "|:QA:|".
       var runEnv = RunEnvironment.ToLower() switch
        {
            "development" => "D",
            "d" => "D",
            "dev" => "D",
            "staging" => "S",
            "s" => "S",
            "stg" => "S",
            "production" => "P",
            "p" => "P",
            "prod" => "P",
            _ => RunEnvironment
        };

        return addFormatting ? $"|:{runEnv}:|" : runEnv;
    }
}
