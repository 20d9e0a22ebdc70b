/*
 * A MEF export that gathers the analyzer executor and every exported layout analyzer.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Xamarin.AndroidDesigner.Diagnostics
{
	[Export]
	public class DiagnosticRegistry
	{
		[Import]
		public AnalyzerExecutor Executor { get; private set; }

		[ImportMany]
		public IEnumerable<IDiagnosticAnalyzer> Analyzers { get; private set; }
	}
}
