/*
 * A sealed dispatchable built from an existing dispatchable context and handed to the base type.
 * Each instance gets a new Guid. SetScope ignores its argument, so unlike Message it records no
 * trace.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Loggers.Entities;
using Dornenor.Serializers.Attributes;
using System;

namespace Dornenor.Messages
{
    [Event("The tracking of all events emitted in various dispatcher", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Log History")]
    public sealed class LogHistory : DispatchableContext, IDispatchable
    {
        [Log("The ID of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// The given context goes straight to the DispatchableContext base, and nothing else is
        /// stored.
        /// </summary>
        public LogHistory(IDispatchableContext context) : base(context)
        {
        }

        public void SetScope(IDispatchable scope)
        {
        }
    }
}
