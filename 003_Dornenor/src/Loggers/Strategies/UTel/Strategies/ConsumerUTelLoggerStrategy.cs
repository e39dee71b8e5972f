/*
 * This UTel strategy accepts any user whose type has the Consumer flag set, even when other flags
 * are combined with it. The rest is inherited from UTelLoggerStrategy.
 */
using Dornenor.Contracts.Entities;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Loggers.Strategies.UTel.Strategies;

public class ConsumerUTelLoggerStrategy(
    ITelemetryService telemetryService,
    ITelemetryNamespace telemetryNamespace,
    UTelLoggerStrategyFileLogger fileLogger)
    : UTelLoggerStrategy(telemetryService, telemetryNamespace, fileLogger)
{
    protected override bool ShouldLog(IUser user) => user.Type.HasFlag(UserType.Consumer);
}
