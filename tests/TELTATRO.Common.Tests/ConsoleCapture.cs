namespace TELTATRO.Common.Tests;

/// <summary>
/// Tests that swap Console.Out run one at a time in this collection.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class ConsoleCapture
{
    public const string Name = "Console";

    public static string Run(Action action)
    {
        var original = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(original);
        }
        return writer.ToString();
    }
}
