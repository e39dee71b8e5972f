/*
 * UTel strategy that sends events only for users whose type carries the EUDB flag; sending, file
 * logging and disposal all come from the base class.
 */
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Loggers.Strategies.UTel.Strategies;

public class EUDBUTelLoggerStrategy : UTelLoggerStrategy
{
    public EUDBUTelLoggerStrategy(
        ITelemetryService telemetryService,
        ITelemetryNamespace telemetryNamespace,
        UTelLoggerStrategyFileLogger fileLogger)
        : base(telemetryService, telemetryNamespace, fileLogger) { }

    protected override bool ShouldLog(IUser user) =>
        user.Type.HasFlag(UserType.EUDB);
}
