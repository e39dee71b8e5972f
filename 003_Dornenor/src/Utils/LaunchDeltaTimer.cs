/*
 * Derives from Stopwatch and adds no members, so it behaves exactly like Stopwatch.
 */
using System.Diagnostics;

namespace Dornenor.Utils;

public class LaunchDeltaTimer : Stopwatch;
