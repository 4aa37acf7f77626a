using System.Collections.Generic;
using System.IO;

namespace Install
{
    /// <summary>
    /// Replaces destination with source, then copies the old contents back over the new ones from
    /// the backup. Files in both places end with the old version.
    /// </summary>
    public class MergeContentTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "source", "destination");
            return new MergeContentTransaction(name, parameters);
        }


        ReplaceContentTransaction copier;
        CopyExistingTransaction merger;
        public MergeContentTransaction(string name, IDictionary<string, string> parameters) : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            // For constructing file names, if an absolute destination is not given, we assume the InputFolder is inferred

            // Establish absolute destination and backup paths
            string dest = Path.Combine(Context.InputFolder, Parameters["destination"]);
            // The default backup path is built from the combined destination.
            string backup = Path.Combine(Context.InputFolder, GetParameter("backup", dest + ".bak"));

            // Update our block of parameters with absolute versions
            Parameters["destination"] = dest;
            Parameters["backup"] = backup;

            // First, move the original file elsewhere while copying in our new source
            copier = new ReplaceContentTransaction(Name + " (copy)", Parameters);

            // Then merge our backup back into the new file
            // NOTE: Copy happens from the backup to the new file, NOT from the source to destination
            // NOTE: Both copies must happen one-after-other so any unwind always has a complete set of the
            // file available to restore. Overlapping copies mean that if copy 2 crashes, copy 1 has residual files in
            // the destination folder but the .bak file has already been removed.
            var execParams = new Dictionary<string, string>(Parameters);
            // The merge copies from the backup, not from the original source.
            execParams["source"] = backup;
            merger = new CopyExistingTransaction(Name + " (merge)", execParams);

            // This way, if the merge crashes, the Unwind calls of the two inner transactions are called in the
            // right order - first, unmerge, then, if merger is OK, unwind copy.
            try
            {
                copier.Context = Context;
                copier.Execute();
                // An inner step has a Context only once it has been reached, and DoUnwind uses
                // that to skip steps that never started.
                merger.Context = Context;
                merger.Execute();
            }
            catch (System.Exception e)
            {
                throw new TransactionException(this, "Exception in delegated transaction", e);
            }
        }
        protected override void DoUnwind()
        {
            // If an Execute failed before the inner steps were created, these fields are still
            // null.
            if (merger != null && merger.Context != null) merger.Unwind();
            if (copier != null && copier.Context != null) copier.Unwind();
        }
    }
}
