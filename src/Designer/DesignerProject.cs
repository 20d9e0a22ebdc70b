/*
 * The designer's view of one Android project: its folder and the lint configuration files in it
 * (lint.xml and any *-baseline.xml), looked up afresh on each read so that a file added later
 * counts. DesignerSession is the base of a designer session over layouts of such a project.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.AndroidDesigner.Completion;

namespace Xamarin.Designer
{
	public class DesignerProject
	{
		public DesignerProject (string directory)
		{
			Directory = directory;
		}

		public string Directory { get; }

		public ICollection<string> DiagnosticConfPaths
			=> new [] { Path.Combine (Directory, "lint.xml") }
				.Concat (System.IO.Directory.EnumerateFiles (Directory, "*-baseline.xml"))
				.ToList ();

		public AndroidLayoutCompletionEngine LayoutCompletionEngine { get; set; }
	}

	public class DesignerSession
	{
		public DesignerSession (DesignerProject project)
		{
			Project = project;
		}

		public DesignerProject Project { get; }
	}
}
