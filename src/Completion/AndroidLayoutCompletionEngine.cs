/*
 * The catalogue of layout widgets, their attributes and values that layout completion offers,
 * read from the Widgets.txt data file embedded in the library: the classes with their base class
 * and layout params, each attribute with the resource types and enum or flag values it takes, and
 * the framework's resources. It answers which elements, attributes and values fit where.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Xamarin.AndroidDesigner.Xml;

namespace Xamarin.AndroidDesigner.Completion
{
	public class AndroidLayoutCompletionEngine
	{
		readonly Dictionary<string, ClassDescriptor> classes = new Dictionary<string, ClassDescriptor> (StringComparer.Ordinal);
		readonly List<(string Type, string Name)> frameworkResources = new List<(string Type, string Name)> ();

		public static AndroidLayoutCompletionEngine Embedded { get; } = new AndroidLayoutCompletionEngine (
			new StreamReader (typeof (AndroidLayoutCompletionEngine).Assembly.GetManifestResourceStream ("Xamarin.AndroidDesigner.Completion.Widgets.txt")));

		public AndroidLayoutCompletionEngine (TextReader reader)
		{
			ClassDescriptor current = null;
			for (var line = reader.ReadLine (); line != null; line = reader.ReadLine ()) {
				var words = line.Split (new [] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || line.StartsWith ("#", StringComparison.Ordinal))
					continue;
				if (line.StartsWith ("\t", StringComparison.Ordinal)) {
					current.AddProperty (new AttributeDescriptor (words [0], words.Skip (1).ToArray ()));
				} else if (words [0] == "resources") {
					frameworkResources.AddRange (words.Skip (2).Select (name => (words [1], name)));
				} else {
					var description = line.IndexOf (" -- ", StringComparison.Ordinal);
					string Word (string marker) => words.TakeWhile (w => w != "--").SkipWhile (w => w != marker).Skip (1).FirstOrDefault ();
					current = new ClassDescriptor (words [1], words [0], Word (":"), Word ("/"), description < 0 ? null : line.Substring (description + 4), this);
					classes.Add (current.TagName, current);
				}
			}
		}

		public IEnumerable<(string Type, string Name)> FrameworkResources => frameworkResources;

		/// <summary>
		/// The classes that may stand as a tag, or with completeTag false every class name.
		/// </summary>
		public IList<ClassDescriptor> GetElementCompletions (bool completeTag)
			=> classes.Values.Where (c => c.IsElement || (!completeTag && !c.IsLayoutParams)).OrderBy (c => c.TagName, StringComparer.Ordinal).ToList ();

		public ClassDescriptor GetClassDescriptor (string name)
			=> name != null && classes.TryGetValue (name, out var descriptor) ? descriptor : null;

		/// <summary>
		/// The element's attributes (a View's, for a class the catalogue lacks) and, with
		/// includeLayoutParams, those of its parent's layout params (the root's being a
		/// ViewGroup's), leaving out those the element already has with or without the prefix.
		/// </summary>
		public IList<AttributeDescriptor> GetAttributeCompletions (AndroidElementCompletionData data, ImmutableDictionary<string, string> existingAttributes, bool includeLayoutParams)
			=> GetAttributes (data, includeLayoutParams)
				.Where (a => !existingAttributes.ContainsKey (a.Name) && !existingAttributes.ContainsKey (data.Prefix + ":" + a.Name))
				.ToList ();

		IEnumerable<AttributeDescriptor> GetAttributes (AndroidElementCompletionData data, bool includeLayoutParams)
		{
			var element = GetClassDescriptor (data.ElementName) ?? GetClassDescriptor ("View");
			var layoutParams = includeLayoutParams ? (GetClassDescriptor (data.ParentName) ?? GetClassDescriptor ("ViewGroup")).GetAssociatedLayoutParams (this) : null;
			return element.Properties.Concat (layoutParams?.Properties ?? Enumerable.Empty<AttributeDescriptor> ());
		}

		/// <summary>
		/// The descriptor of the attribute as written ("app:layout_behavior"), or else of its local
		/// name ("text" for "android:text").
		/// </summary>
		public AttributeDescriptor GetAttributeDescriptor (AndroidElementCompletionData data, AndroidAttributeCompletionData attribute)
		{
			var attributes = GetAttributes (data, true).ToList ();
			return attributes.FirstOrDefault (a => a.Name == attribute.FullName) ?? attributes.FirstOrDefault (a => a.Name == attribute.Name);
		}

		/// <summary>
		/// The namespace URI that a prefix usually names: "android", "tools" or "app".
		/// </summary>
		public string GetNamespaceValueCompletion (string prefix)
			=> new [] { AttributeType.Android, AttributeType.Tools, AttributeType.App }.Select (AndroidNamespaces.GetNamespace).FirstOrDefault (ns => ns.Prefix == prefix).Uri;
	}

	public class AttributeDescriptor
	{
		/// <summary>
		/// From the words of the catalogue after the name: the types it takes, then "enum" or
		/// "flag" and its values.
		/// </summary>
		public AttributeDescriptor (string name, string [] words)
		{
			Name = name;
			var values = Array.FindIndex (words, w => w == "enum" || w == "flag");
			Types = values == 0 || words.Length == 0 ? Array.Empty<string> () : words [0].Split ('|');
			Values = values < 0 ? Array.Empty<string> () : words.Skip (values + 1).ToArray ();
			Description = string.Join (" ", words);
		}

		public string Name { get; }
		public string Description { get; }
		public IReadOnlyList<string> Types { get; }
		public IReadOnlyList<string> Values { get; }

		public bool Takes (string resourceType) => Types.Contains (resourceType);
	}

	public enum AndroidCompletionType
	{
		Plain,
		IdReference,
	}

	public class AndroidElementCompletionData
	{
		public AndroidElementCompletionData (string elementName, string parentName, string prefix)
		{
			ElementName = elementName;
			ParentName = parentName;
			Prefix = prefix;
		}

		public string ElementName { get; }
		public string ParentName { get; }
		public string Prefix { get; }
	}

	public class AndroidAttributeCompletionData
	{
		public AndroidAttributeCompletionData (string name, string fullName)
		{
			Name = name;
			FullName = fullName;
		}

		public string Name { get; }
		public string FullName { get; }
	}
}
