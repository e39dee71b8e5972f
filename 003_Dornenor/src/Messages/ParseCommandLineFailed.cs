/*
 * Records a failed command line parse, keeping only the error kinds from the parser's error list.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using CommandLine;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

using System.Collections.Generic;
using System.Linq;

[Event("When command line failed to be parsed", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Parse Command Line Failed")]
public sealed class ParseCommandLineFailed : Message
{
    #region Properties (1)

    [Log(Description = "A list of reasons why the parsing failed.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public IEnumerable<ErrorType> Reasons { get; }
    #endregion Properties

    #region Constructors (1)

    public ParseCommandLineFailed(IEnumerable<Error> errors) : base()
    {
        // Select is lazy, so Reasons is a query over the caller's errors that is read again each
        // time it is enumerated; a null errors argument throws at once.
        Reasons = errors.Select(err => err.Tag);
    }
    #endregion Constructors
}
