using System.Collections.Generic;
using System.IO;

namespace Install
{
    // Removes read-only flags from the specified file/folder so it can be edited - this should be done before backing up!
    public class RemoveReadOnlyTransaction : Transaction
    {
        /// <summary>
        /// Sets the attributes of path to Normal, clearing read-only, hidden and other flags as
        /// well.
        /// </summary>
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "path");
            return new RemoveReadOnlyTransaction(name, parameters);
        }
        private string path = "";
        public RemoveReadOnlyTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            path = Path.Combine(Context.InputFolder, Parameters["path"]);

            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
            }
            else
            {
                // Any path that is not an existing file is treated as a folder. Only that folder's
                // own attributes change, not its contents.
                DirectoryInfo directory = new DirectoryInfo(path);
                directory.Attributes = FileAttributes.Normal;
            }
        }
        protected override void DoUnwind()
        {
        }
    }
}
