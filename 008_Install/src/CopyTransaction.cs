using System.Collections.Generic;
using System.IO;

namespace Install
{
    /// <summary>
    /// Copies every glob match of source into destination. Unwind does nothing, so copied files
    /// stay in place after a rollback.
    /// </summary>
    public class CopyTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source", "destination");
            return new CopyTransaction(name, parameters);
        }

        // Copies folder source to folder destination.
        // Overwrites if destination folder exists, and does NOT create a backup.
        // Creates destination folder if it doesn't exist
        // Only works for folders.
        protected bool forceCopy = true;
        public CopyTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            var source = Parameters["source"];
            // Patterns are matched against "base" when it is given, otherwise against InputFolder.
            var sourceBase = Path.Combine(Context.InputFolder, GetParameter("base", Context.InputFolder));
            var destination = Path.Combine(Context.InputFolder, Parameters["destination"]);
            var sources = Utils.Glob(source, sourceBase);
            
            // Now work with fully normalised source and destination directories
            foreach (var src in sources)
            {
                // With forceCopy true every match is copied. CopyExistingTransaction clears it, so
                // a match that no longer exists is skipped.
                if(forceCopy || Utils.Exists(src))
                    Utils.EnsureCopy(src, destination);
            }
        }
        protected override void DoUnwind()
        {
        }
    }
    /// <summary>
    /// Same as CopyTransaction, but skips sources that no longer exist when the copy runs.
    /// </summary>
    public class CopyExistingTransaction : CopyTransaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source", "destination");
            return new CopyExistingTransaction(name, parameters);
        }

        // Copies folder source to folder destination.
        // Overwrites if destination folder exists, and does NOT create a backup.
        // Creates destination folder if it doesn't exist
        // Only works for folders.
        public CopyExistingTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
            forceCopy = false;
        }
    }
}
