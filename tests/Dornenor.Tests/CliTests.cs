using CliProgram = Dornenor.CLI.Program;
using Xunit;

namespace Dornenor.Tests;

/// <summary>
/// The launcher's help, version and errors. A parsed command goes on to start the installed
/// editor, which needs the package; the app's handler reads the same options (ActivationTests).
/// </summary>
public class CliTests
{
    private static (int Code, string Output) Run(params string[] args)
    {
        var output = new StringWriter();
        var original = Console.Out;
        Console.SetOut(output);
        try
        {
            return (CliProgram.Main(args), output.ToString());
        }
        finally
        {
            Console.SetOut(original);
        }
    }

    [Fact]
    public void HelpAndVersionExitZeroAndABadOptionPrintsHelpAndExitsOne()
    {
        var help = Run("--help");
        var version = Run("--version");
        var bad = Run("open", "--no-such-option", "a.mp4");

        Assert.Equal(0, help.Code);
        Assert.Contains("launch", help.Output);
        Assert.Contains("open", help.Output);
        Assert.Equal(0, version.Code);
        Assert.Equal(1, bad.Code);
        Assert.Contains("--referrer", bad.Output);
    }
}
