/*
 * Handles file activations. Every activated file-system item is added to the user's permitted
 * files before anything else happens. Only the "open" verb, compared case-insensitively, leads on
 * to editing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Messages;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Contracts.Entities;

namespace Dornenor.Handlers;

public class FileActivatedHandler: Handler<FileActivated>
{
    public FileActivatedHandler(IScopedDispatcher dispatcher, Logger logger)
        : base(dispatcher, logger)
    { }
    public override async Task Handle(FileActivated message)
    {
        RegisterFilesAsPermitted(message.FileInfos);
        if (message.Verb.ToUpperInvariant() == "OPEN")
        {
            await Dispatcher.Dispatch(new FilesSelectedToEdit(message.FileInfos, message.Referrer)).ConfigureAwait(false);
        }
        else
        {
            Logger.Log("Unknown file activation verb");
        }
    }
    /// <summary>
    /// Only `IFileSystemOpenable` items are kept, and they are appended to the stored list without
    /// removing duplicates.
    /// </summary>
    private static void RegisterFilesAsPermitted(IEnumerable<IOpenable> fileInfos)
    {
        UserSettings.Values.PermittedFiles = UserSettings.Values.PermittedFiles.Concat(fileInfos.OfType<IFileSystemOpenable>());
    }
}
