using System.Collections.Generic;
using System.IO;

namespace Install
{
    /// <summary>
    /// Moves destination to the backup path and copies source into its place. Unwind puts the
    /// backup back and keeps the new copy as ".failed".
    /// </summary>
    public class ReplaceContentTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source", "destination");
            return new ReplaceContentTransaction(name, parameters);
        }

		// Replaces the target with source.
		// Either file or folder, target's old contents are backed up with .bak.
		// Old backup is removed
		private string source = "";
		private string destination = "";
		private string backup = "";

		bool moveStarted;
		bool moveCompleted;

		public ReplaceContentTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            source = Path.Combine(Context.InputFolder, Parameters["source"]);
            destination = Path.Combine(Context.InputFolder, Parameters["destination"]);
            // The default backup is destination plus ".bak".
            backup = Path.Combine(Context.InputFolder, GetParameter("backup", destination + ".bak"));

            Utils.AssertFileSystemTypes(source, destination);

            Utils.EnsureRemoved(backup);

            // Set before the move so Unwind can tell the move began, even if it then threw.
            moveStarted = true;

            // Move the original file to backup, then copy the new file into place
            // If destination doesn't exist, we just do the copy
            if (Utils.Exists(destination))
            {
                Utils.EnsureMoved(destination, backup);
                moveCompleted = true;
            }
            else
            {
                // With no old destination there is nothing to move, so the move counts as
                // complete.
                moveCompleted = true;
            }

            Utils.EnsureCopy(source, destination);
		}
        protected override void DoUnwind()
        {
			// Put the backup version back in sync
			// Copy the new version of the file with a .failed attached so we can debug the installer to see
			// why it failed. Any old failed file is removed.
			// NOTE that we're unwinding, so the source and destination variables have already been initialised!
			string failed = destination + ".failed";
			Utils.EnsureRemoved(failed);
			// After a completed move the backup path holds the old file. When there was no old
			// destination, that path was just emptied, so restoring it may fail.
			if (moveCompleted)
			{
				Utils.EnsureMoved(destination, failed);
				Utils.EnsureMoved(backup, destination);
			}
			else if (moveStarted)
			{
			    // A move that threw part way may have left both paths, so the backup is copied
			    // instead of moved.
			    Utils.EnsureCopy(backup, destination);
			}
		}

    }
}
