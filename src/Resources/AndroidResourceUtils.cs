/*
 * Recognises resource references in attribute values and text (@type/name, @+id/name,
 * @android:type/name) and theme references (?attr/name), and resolves a project resource
 * reference through the project's ResourceScope, following references that point at further
 * references until a plain value is reached. Framework resources and theme attributes are not in
 * the scope, so they resolve to nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.AndroidDesigner.Resources.Ast;
using Xamarin.Designer;

namespace Xamarin.AndroidDesigner.Resources
{
	public static class AndroidResourceUtils
	{
		/// <summary>
		/// A bound on chains of references, so that resources that refer to each other end.
		/// </summary>
		const int MaxReferenceDepth = 16;

		public static bool IsResource (string value)
			=> value != null && value.StartsWith ("@", StringComparison.Ordinal) && value.IndexOf ('/') > 1;

		public static bool IsThemeReference (string value)
			=> value != null && value.Length > 1 && value [0] == '?';

		/// <summary>
		/// Colours, and drawables that are given as a colour value.
		/// </summary>
		public static bool IsColorResource (string type, string value)
			=> type == "color" || (type == "drawable" && value != null && value.StartsWith ("#", StringComparison.Ordinal));

		public static Task<ResourceScope> GetResourceScopeAsync (AndroidDesignerSession session, DesignerProject project)
			=> Task.Run (() => ResourceScope.Load (project.Directory));

		/// <summary>
		/// The resource that the reference finally names, or null when it is not in the scope.
		/// </summary>
		public static ResourceValue GetResourceValue (AndroidDesignerSession session, DesignerProject project, ResourceScope scope, string reference)
		{
			ResourceValue resource = null;
			for (var depth = 0; depth < MaxReferenceDepth && IsResource (reference); depth++) {
				var slash = reference.IndexOf ('/');
				var type = reference.Substring (1, slash - 1).TrimStart ('+');
				// A package prefix other than the project's own, as in @android:color/black.
				if (type.Contains (':'))
					return null;
				resource = scope.GetValue (type, reference.Substring (slash + 1));
				if (resource == null)
					return null;
				reference = resource.Value;
			}
			return resource;
		}
	}
}
