/*
 * Describes one diagnostic rule: id, user-facing text, category, default severity and help link.
 * Identity is the id alone, so two infos with the same id compare equal in sets and dictionaries
 * regardless of their other fields.
 */
using System;

namespace Xamarin.AndroidDesigner.Diagnostics {
	public sealed class DiagnosticInfo : IEquatable<DiagnosticInfo> {
		public DiagnosticInfo (string id, string title, string description, string category, string explanation = null, DiagnosticSeverity defaultSeverity = DiagnosticSeverity.Suggestion, string helpLinkUri = null)
		{
			// Id, title and description are required; explanation is normalised to an empty
			// string, while category and help link may stay null.
			id.ThrowIfNullOrEmpty (nameof (id));
			title.ThrowIfNullOrEmpty (nameof (title));
			description.ThrowIfNullOrEmpty (nameof (description));

			Id = id;
			Title = title;
			Description = description;
			Explanation = explanation ?? string.Empty;
			Category = category;
			DefaultSeverity = defaultSeverity;
			HelpLinkUri = helpLinkUri;
		}

		public string Id { get; }
		public string Title { get; }
		public string Description { get; }
		public string Explanation { get; }
		public string Category { get; }
		public DiagnosticSeverity DefaultSeverity { get; }
		public string HelpLinkUri { get; }

		/// <summary>
		/// Ordinal comparison means ids differing only in case are distinct.
		/// </summary>
		public bool Equals (DiagnosticInfo other) =>
			string.Equals (Id, other.Id, StringComparison.Ordinal);

		public override bool Equals (object obj) =>
			obj is DiagnosticInfo other && Equals (other);

		public override int GetHashCode () => Id.GetHashCode ();
	}
}
