/*
 * Describes the three command-line verbs (open, launch and dispatch) for the CommandLine parser.
 * Each verb's options class inherits the referrer, correlation id and session id options, so any
 * verb can carry them next to its own positional value.
 */
using CommandLine;

namespace Dornenor.Activations.CommandLine.CLIConfig;

/// <summary>
/// The referrer options every verb takes; they tell who started the editor.
/// </summary>
public abstract class ReferrerOptions
{
    [Option("referrer", HelpText = "Who asks for the editor.")]
    public string? Referrer { get; set; }

    [Option("correlation-id", HelpText = "The correlation id of the request.")]
    public string? CorrelationId { get; set; }

    [Option("session-id", HelpText = "The session id of the request.")]
    public string? SessionId { get; set; }
}

[Verb("open", HelpText = "Opens files in the editor.")]
public class OpenOptions : ReferrerOptions
{
    /// <summary>
    /// Min = 1 with Required makes the parser reject an open verb given no paths; the positional
    /// values after the verb are collected into this sequence.
    /// </summary>
    [Value(0, MetaName = "files", Min = 1, Required = true, HelpText = "The files to open.")]
    public IEnumerable<string> Files { get; set; } = [];
}

[Verb("launch", HelpText = "Launches the editor, optionally at a path of the web app.")]
public class LaunchOptions : ReferrerOptions
{
    /// <summary>
    /// With no path after the verb, both the parser's Default and the initializer leave the root
    /// "/".
    /// </summary>
    [Value(0, MetaName = "uri", Default = "/", HelpText = "The path of the web app to open, such as /create.")]
    public string Uri { get; set; } = "/";
}

[Verb("dispatch", HelpText = "Hands a message to the running editor.")]
public class DispatchOptions : ReferrerOptions
{
    [Value(0, MetaName = "message", Required = true, HelpText = "The message, as JSON.")]
    public string? Message { get; set; }
}
