using System.Collections.Generic;
using System.IO;
namespace Install
{
    /// <summary>
    /// Copies source to the backup path, which defaults to source plus ".bak". Unwind deletes only
    /// that backup and leaves source alone.
    /// </summary>
    public class BackupTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source");
            return new BackupTransaction(name, parameters);
        }


		// Copies the file at source and appends .bak
		// Remove target first if it's present
		private string source = "";
		private string backup = "";
		public BackupTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }

        // Copies the source file and appends '.bak'... this can be overwritten to give the default backup source.
        // If source is a folder, the source folder will be copied and .bak will be appended
        protected override void DoExecute()
        {
            // A rooted path in the parameter makes Path.Combine ignore InputFolder.
            source = Path.Combine(Context.InputFolder, Parameters["source"]);
            // The default is built from the combined source path, so with no "backup" parameter
            // the backup lands beside the source.
            backup = Path.Combine(Context.InputFolder, GetParameter("backup", source + ".bak"));

            Utils.AssertFileSystemTypes(source, backup);

            // Any older backup is removed first so the copy does not mix into it.
            Utils.EnsureRemoved(backup);
            Utils.EnsureCopy(source, backup);
        }
        protected override void DoUnwind()
        {
            Utils.EnsureRemoved(backup);
        }

    }
}
