/*
 * The resources of one Android project as read from the XML files of its res/values folders
 * (values, values-night ...): each element of <resources> with a name becomes a value of its type
 * (the element's name, or the type attribute of an <item>), with the element's text as its value.
 * Definitions in the unqualified values folder win over those of qualified folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xamarin.AndroidDesigner.Resources.Ast;

namespace Xamarin.AndroidDesigner.Resources
{
	public class ResourceScope
	{
		readonly Dictionary<(string Type, string Name), ResourceValue> values = new Dictionary<(string Type, string Name), ResourceValue> ();

		public static ResourceScope Load (string projectDirectory)
		{
			var scope = new ResourceScope ();
			var res = Path.Combine (projectDirectory, "res");
			if (!Directory.Exists (res))
				return scope;
			var folders = Directory.EnumerateDirectories (res, "values*")
				.OrderBy (folder => Path.GetFileName (folder) == "values" ? 0 : 1)
				.ThenBy (folder => folder, StringComparer.Ordinal);
			foreach (var file in folders.SelectMany (folder => Directory.EnumerateFiles (folder, "*.xml").OrderBy (f => f, StringComparer.Ordinal))) {
				try {
					foreach (var element in XDocument.Load (file).Root?.Elements () ?? Enumerable.Empty<XElement> ()) {
						var name = (string)element.Attribute ("name");
						var type = element.Name.LocalName == "item" ? (string)element.Attribute ("type") : element.Name.LocalName;
						if (name != null && type != null)
							scope.values.TryAdd ((type, name), new ResourceValue (type, name, element.Value.Trim ()));
					}
				} catch (XmlException e) {
					Loggers.Android.LogWarning ("Resource file {0} is not well formed: {1}", file, e.Message);
				}
			}
			return scope;
		}

		public IEnumerable<ResourceValue> Values => values.Values;

		public ResourceValue GetValue (string type, string name)
			=> values.TryGetValue ((type, name), out var value) ? value : null;
	}
}

namespace Xamarin.AndroidDesigner.Resources.Ast
{
	public class ResourceValue
	{
		public ResourceValue (string type, string name, string value)
		{
			Type = type;
			Name = name;
			Value = value;
		}

		public string Type { get; }
		public string Name { get; }
		public string Value { get; }
	}
}
