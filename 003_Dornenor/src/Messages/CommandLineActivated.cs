/*
 * Activation message that carries the command-line arguments and derives its hash from them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

namespace Dornenor.Messages;

[Event("When the app was activated by command line", DiagnosticLevel.Optional,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Activation] Command Line Activated")]
public class CommandLineActivated : Activated
{
    [JsonPropertyName("arguments")]
    public IEnumerable<string> Arguments
    {
        get;
        private set;
    }

    public CommandLineActivated(IEnumerable<string> arguments)
    {
        this.Arguments = arguments;
    }

    [JsonConstructor]
    private CommandLineActivated() : base()
    {
    }

    /// <summary>
    /// Arguments ["a", "b"] give the seed "command_line_activated|a b", and a single argument "a b"
    /// gives the same seed. If Arguments is null, string.Join throws ArgumentNullException.
    /// </summary>
    public override string ToHash()
    {
        return ComputeHash("command_line_activated|" + string.Join(" ", this.Arguments));
    }
}
