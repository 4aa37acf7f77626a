using System.Collections.Generic;
using System.IO;

namespace Install
{
    /// <summary>
    /// Creates the base folder and each child the glob returns. Unwind removes nothing.
    /// </summary>
    public class CreateTreeTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "base", "children");
            return new CreateTreeTransaction(name, parameters);
        }

        // Creates folder base and the child folders matched by children.
        public CreateTreeTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            var treebase = Path.Combine(Context.InputFolder, Parameters["base"]);

            // Unlike sub-paths, we always create treeBase
            Utils.EnsureDirectory(treebase);

            // Child directories are NOT recursive
            var children = Utils.Glob(GetParameter("children", ""), treebase);
            foreach (var c in children)
            {
                // When a glob result is already absolute, Path.Combine returns it unchanged.
                Utils.EnsureDirectory(Path.Combine(treebase, c));
            }
        }
        protected override void DoUnwind()
        {
        }
    }
}
