/*
 * RemoveTransaction deletes the paths that a '|'-separated source pattern matches in one folder,
 * and CleanupTransaction deletes filter matches in a folder and all its subfolders. Neither keeps
 * a copy, so both unwinds are empty.
 */
using System.Collections.Generic;
using System.IO;

namespace Install
{
    public class RemoveTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source");
            return new RemoveTransaction(name, parameters);
        }
        public RemoveTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }

        protected override void DoExecute()
        {
            var source = Parameters["source"];
            var sourceBase = Path.Combine(Context.InputFolder, GetParameter("base", Context.InputFolder));
            // A missing base folder gives no matches, and EnsureRemoved skips a plain name that
            // does not exist.
            var sources = Utils.Glob(source, sourceBase);
            foreach (var src in sources)
            {
                Utils.EnsureRemoved(src);
            }
        }
        protected override void DoUnwind()
        {
        }
    }
    public class CleanupTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source");
            // Two single-key checks act the same as one check of both keys.
            AssertParameters(parameters, "filter");
            return new CleanupTransaction(name, parameters);
        }
        public CleanupTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }

        protected override void DoExecute()
        {
            var source = Parameters["source"];
            var filter = Parameters["filter"];
			ProcessDirectory(Path.Combine(Context.InputFolder, source), filter);
		}

		/// <summary>
		/// Matches are deleted before subfolders are listed, so a folder removed by the filter is
		/// not entered. With filter *.tmp, every top-level .tmp entry is removed first, then each
		/// remaining subfolder is handled the same way.
		/// </summary>
		private void ProcessDirectory(string directory, string filter)
		{
			// Delete all matching files in this directory
			var targetFiles = Utils.Glob(filter, directory);
			foreach(var t in targetFiles)
			{
				Utils.EnsureRemoved(t);
			}
			// Then process all of the child directories
			var children = Directory.GetDirectories(directory);
			foreach(var c in children)
			{
				ProcessDirectory(c, filter);
			}
		}
        protected override void DoUnwind()
        {
        }
    }
}
