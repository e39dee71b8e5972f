/*
 * UTel strategy that sends events only for users whose type carries the GCC flag, reusing the base
 * class for sending, file logging and disposal.
 */
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Loggers.Strategies.UTel.Strategies;

public class USGUTelLoggerStrategy : UTelLoggerStrategy
{
    public USGUTelLoggerStrategy(
        ITelemetryService telemetryService,
        ITelemetryNamespace telemetryNamespace,
        UTelLoggerStrategyFileLogger fileLogger)
        : base(telemetryService, telemetryNamespace, fileLogger) { }

    protected override bool ShouldLog(IUser user) =>
        user.Type.HasFlag(UserType.GCC);
}
