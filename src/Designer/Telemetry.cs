/*
 * Telemetry of the designer: how long each layout analyzer runs, summed over the runs of one
 * analyzer registration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Xamarin.Designer.Telemetry
{
	/// <summary>
	/// The time each analyzer has spent, summed over the runs of one registration.
	/// </summary>
	public class AnalyzersDiagnosticTelemetry
	{
		readonly Dictionary<string, TimeSpan> durations = new Dictionary<string, TimeSpan> ();

		public long BeginAnalyzerTelemetry (string analyzerName) => Stopwatch.GetTimestamp ();

		public void EndAnalyzerTelemetry (string analyzerName, long start)
		{
			durations.TryGetValue (analyzerName, out var total);
			durations [analyzerName] = total + Stopwatch.GetElapsedTime (start);
		}
	}
}
