/*
 * Turns raw command-line arguments into application messages. One shared parser reads the
 * arguments as one of three verbs: open, launch or dispatch. Each `WithParsedAsync` callback runs
 * only when its options type is the verb that was parsed. Open sends a file activation, launch
 * sends a protocol activation for a URL on the consumer app's host, and dispatch forwards a
 * message string. When parsing fails, nothing is dispatched and a failure record is logged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Messages;
using Dornenor.Utils;
using Dornenor.Config;
using Dornenor.Entities;
using FileInfo = Dornenor.Entities.FileInfo;
using Dornenor.Loggers;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Cli = Dornenor.Activations.CommandLine.CLIConfig;
using CommandLine;

namespace Dornenor.Handlers;

public class CommandLineActivatedHandler: Handler<CommandLineActivated>
{
    /// <summary>
    /// Overrides the base class default of Normal.
    /// </summary>
    public override Priority Priority => Priority.Lowest;
    /// <summary>
    /// Built on first use and then reused by every instance. Help and version output are turned off
    /// and no help writer is set, so bad input produces only the error list handled at the end of
    /// `Handle`.
    /// </summary>
    private static Parser Parser => parser ??= new Parser(settings =>
    {
        settings.HelpWriter = null;
        settings.AutoHelp = false;
        settings.AutoVersion = false;
        settings.GetoptMode = true;
    });
    private static Parser? parser;
    public CommandLineActivatedHandler(IScopedDispatcher dispatcher, Logger logger)
        : base(dispatcher, logger)
    { }
    public override async Task Handle(CommandLineActivated message)
    {
        var result = Parser.ParseArguments<
            Cli.OpenOptions,
            Cli.LaunchOptions,
            Cli.DispatchOptions
        >(message.Arguments);

        // Handle file opens command
        await result.WithParsedAsync<Cli.OpenOptions>(
            async options =>
            {
                // Paths for which `FileInfo.Create` returns null are dropped.
                var fileInfos = options.Files
                    .Select(file => FileInfo.Create(file))
                    .Where(file => file != null)
                    .ToArray();
                // If no path produced a file, nothing is dispatched.
                if (fileInfos.Any())
                {
                    // When no referrer is given, "edit-with" is used.
                    await Dispatcher.Dispatch(new FileActivated("open", fileInfos, Referrer.Create(options.Referrer ?? "edit-with", options.CorrelationId, options.SessionId))).ConfigureAwait(false);
                }
            }
        ).ConfigureAwait(false);

        // Handle launch command
        await result.WithParsedAsync<Cli.LaunchOptions>(
            async options =>
            {
                var builder = new UriBuilder(AppConfiguration.ConsumerAppUrl.GetLeftPart(UriPartial.Authority).TrimEnd('/') + options.Uri);
                var query = builder.Query.FromQueryString();
                // Each tracking value is added to the query only when it is non-blank, so empty
                // options leave the query as given.
                if (!string.IsNullOrWhiteSpace(options.Referrer))
                {
                    query.Set("utm_source", options.Referrer);
                }
                if (!string.IsNullOrWhiteSpace(options.CorrelationId))
                {
                    query.Set("correlation-id", options.CorrelationId);
                }
                if (!string.IsNullOrWhiteSpace(options.SessionId))
                {
                    query.Set("session-id", options.SessionId);
                }
                builder.Query = query.ToQueryString();

                await Dispatcher.Dispatch(new ProtocolActivated(builder.Uri)).ConfigureAwait(false);
            }
        ).ConfigureAwait(false);

        // Handle message command (used for inter-process and inter-window messaging)
        await result.WithParsedAsync<Cli.DispatchOptions>(
            async options =>
            {
                // A dispatch verb without a message is ignored.
                if (options.Message == null)
                {
                    return;
                }
                // When no referrer is given, "message" is used.
                await Dispatcher.Dispatch(new MessageActivated(options.Message, Referrer.Create(options.Referrer ?? "message", options.CorrelationId, options.SessionId))).ConfigureAwait(false);
            }
        ).ConfigureAwait(false);

        result.WithNotParsed(errors =>
        {
            var failed = new ParseCommandLineFailed(errors);
            failed.SetScope(message);
            Logger.Log(failed);
        });
    }
}
