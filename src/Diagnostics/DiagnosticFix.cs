/*
 * Bundles one or more diagnostics with a title, priority and fixer delegate that the editor can
 * apply later. Factory overloads either wrap a caller-supplied fixer or build one from an XML
 * transaction; Apply runs the fixer once for every diagnostic in the bundle, in array order.
 */
using System;
using System.Collections.Immutable;
using System.Threading;

using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Diagnostics {
	class DiagnosticFix {
		public const string DiagnosticSuppressionID = "suppressAny";

		private readonly DiagnosticFixer fixerAction;

		private DiagnosticFix (ImmutableArray<Diagnostic> diagnostics, string title, DiagnosticFixPriority priority, DiagnosticFixer fixerAction)
		{
			Diagnostics = diagnostics;
			Title = title;
			Priority = priority;
			this.fixerAction = fixerAction;
		}

		public ImmutableArray<Diagnostic> Diagnostics { get; }
		public string Title { get; }
		public DiagnosticFixPriority Priority { get; }

		/// <summary>
		/// The transaction is applied to whatever item lies at each diagnostic's span start at
		/// apply time, not when the fix is created.
		/// </summary>
		public static DiagnosticFix Create (Diagnostic diagnostic, string title, AndroidXmlTransaction transaction, DiagnosticFixPriority priority = DiagnosticFixPriority.Medium)
		{
			return new DiagnosticFix (ImmutableArray.Create (diagnostic), title, priority, (d, l, t) => {
				TransactionBasedFix (d, l, t, transaction);
			});
		}

		/// <summary>
		/// Every diagnostic in this fix runs the transaction on the same captured item, regardless
		/// of where its span points.
		/// </summary>
		public static DiagnosticFix Create (Diagnostic diagnostic, string title, AndroidXmlTransaction transaction, AndroidXmlItem item, DiagnosticFixPriority priority = DiagnosticFixPriority.Medium)
		{
			return new DiagnosticFix (ImmutableArray.Create (diagnostic), title, priority, (d, l, t) => {
				TransactionBasedFix (d, l, t, transaction, item);
			});
		}

		public static DiagnosticFix Create (Diagnostic diagnostic, string title, DiagnosticFixer fixerAction, DiagnosticFixPriority priority = DiagnosticFixPriority.Medium)
		{
			return new DiagnosticFix (ImmutableArray.Create (diagnostic), title, priority, fixerAction);
		}

		public static DiagnosticFix Create (ImmutableArray<Diagnostic> diagnostics, string title, DiagnosticFixer fixerAction, DiagnosticFixPriority priority = DiagnosticFixPriority.Medium)
		{
			return new DiagnosticFix (diagnostics, title, priority, fixerAction);
		}

		/// <summary>
		/// The same fixer is called per diagnostic, so a fix covering three diagnostics performs
		/// three edits.
		/// </summary>
		internal void Apply (LayoutInfo layout, CancellationToken token)
		{
			foreach (var d in Diagnostics) {
				fixerAction (d, layout, token);
			}
		}

		static void TransactionBasedFix (Diagnostic diagnostic, LayoutInfo layout, CancellationToken token, AndroidXmlTransaction transaction)
		{
			// Resolves the target by searching from the layout root for the item containing the
			// diagnostic's start offset.
			TransactionBasedFix (diagnostic, layout, token, transaction, layout.Root.FindItemAtPosition (diagnostic.Span.Start));
		}

		static void TransactionBasedFix (Diagnostic diagnostic, LayoutInfo layout, CancellationToken token, AndroidXmlTransaction transaction, AndroidXmlItem item)
		{
			// If no item is found at that position the fix does nothing instead of failing.
			if (item == null) {
				return;
			}

			transaction.Run (item);
		}

		internal delegate void DiagnosticFixer (Diagnostic diagnostic, LayoutInfo layout, CancellationToken token);
	}
}
