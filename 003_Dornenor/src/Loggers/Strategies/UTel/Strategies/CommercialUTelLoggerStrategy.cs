/*
 * This UTel strategy accepts only users whose type equals Personal or Commercial exactly. Unlike
 * the consumer variant, it does not test flags. All other behaviour comes from UTelLoggerStrategy.
 */
using Dornenor.Contracts.Entities;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Loggers.Strategies.UTel.Strategies;

public class CommercialUTelLoggerStrategy(
    ITelemetryService telemetryService,
    ITelemetryNamespace telemetryNamespace,
    UTelLoggerStrategyFileLogger fileLogger)
    : UTelLoggerStrategy(telemetryService, telemetryNamespace, fileLogger)
{
    protected override bool ShouldLog(IUser user) => user.Type is UserType.Personal or UserType.Commercial;
}
