/*
 * Grants a named user full control over a file or folder. A relative path is taken under the
 * install input folder and an absolute one is used as is. Unwind leaves the added rules in place.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace Install
{
    public class EnsureAccessTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "path", "user");
            return new EnsureAccessTransaction(name, parameters);
        }

		private string path = "";
		private string user = "";

		public EnsureAccessTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
			path = Path.Combine(Context.InputFolder, Parameters["path"]);
			user = Parameters["user"];

            // Any path that is not an existing file, including a missing one, is handled as a
            // directory.
            if (File.Exists(path))
            {
                FileSecurity fs = File.GetAccessControl(path);
                fs.AddAccessRule(new FileSystemAccessRule(user, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(path, fs);
			}
			else
			{
				// The first rule covers only the folder itself and the second is inherit-only and
				// reaches subfolders and files, so together the user controls the whole tree.
				DirectorySecurity ds = Directory.GetAccessControl(path);
				// Own
				ds.AddAccessRule(new FileSystemAccessRule(
					user,
					FileSystemRights.FullControl,
					InheritanceFlags.None,
					PropagationFlags.None,
					AccessControlType.Allow));
				// Children
				ds.AddAccessRule(new FileSystemAccessRule(
					user,
					FileSystemRights.FullControl,
					InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
					PropagationFlags.InheritOnly,
					AccessControlType.Allow));

				Directory.SetAccessControl(path, ds);
			}
        }
        protected override void DoUnwind()
        {
        }
    }
}
