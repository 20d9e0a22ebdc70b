/*
 * The designer's view of one Android project: its folder and the lint configuration files in it
 * (lint.xml and any *-baseline.xml), looked up afresh on each read so that a file added later
 * counts. Once the designer has set the project up, it is marked initialized and the parts that
 * waited for it, such as the classifiers that resolve resources, hear of it through Initialized.
 * DesignerSession is the base of a designer session over layouts of such a project, with the
 * root of the items it shows.
 */
using System;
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

		public bool ProjectInitialized { get; private set; }

		public event EventHandler Initialized;

		public void Initialize ()
		{
			ProjectInitialized = true;
			Initialized?.Invoke (this, EventArgs.Empty);
		}
	}

	public class DesignerSession
	{
		public DesignerSession (DesignerProject project)
		{
			Project = project;
		}

		public DesignerProject Project { get; }

		public virtual DesignerItem RootItem => null;
	}
}
