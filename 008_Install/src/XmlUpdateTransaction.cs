using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;

namespace Install
{
    /// <summary>
    /// Sets the value of every node the XPath selects and saves the file. It throws only when
    /// "expected" is "true" and nothing matched.
    /// </summary>
    public class XmlUpdateTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "file", "select", "newValue");
            return new XmlUpdateTransaction(name, parameters);
        }

        // Changes content of nodes given selection to newValue.
        // No effect if xpath selects nothing!
        public XmlUpdateTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            var file = Path.Combine(Context.InputFolder, Parameters["file"]);
            var xpath = Parameters["select"];
            var newVal = Parameters["newValue"];
            bool expected = GetParameter("expected", "false") == "true";

            // Read XML document at path given
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            xml.XmlResolver = null;
            xml.Load(file);

            // Navigate to place indicated by xpath and set value to ours
            XPathNavigator nav = xml.CreateNavigator();
            XPathNodeIterator iter = nav.Select(xpath);
            bool updated = false;
            while (iter.MoveNext())
            {
                updated = true;
                iter.Current.SetValue(newVal);
            }

            // We often don't expect the xml to be updated - eg edit* transactions intentionally try to
            // catch xpath and regex expressions that don't quite match and try to do a goodly guess in
            // finding the target to edit.
            if(expected && !updated)
                throw new TransactionException(this, "No updates were made to xml");

            // Save the document with its updated contents
            xml.Save(file);
        }
        protected override void DoUnwind()
        {
        }
    }
    /// <summary>
    /// Replaces regex matches, ignoring case, one line at a time. Patterns cannot span lines.
    /// </summary>
    public class RegexTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "file", "regex", "newValue");
            return new RegexTransaction(name, parameters);
        }

        // Replaces matches of regex in each line of file with newValue.
        // No effect if regex matches nothing!
        public RegexTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
            // All done by construction
        }
        protected override void DoExecute()
        {
            var file = Path.Combine(Context.InputFolder, Parameters["file"]);
            var regex = Parameters["regex"];
            var newValue = Parameters["newValue"];
            bool expected = GetParameter("expected", "false") == "true";
            // Only the exact lowercase "true" counts for both options.
            bool skipMissing = GetParameter("skipMissing", "false") == "true";

            // Process text file line by line
            // IGNORE CASE
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            bool didReplace = false;
            List<string> updatedLines = new List<string>();
            if (File.Exists(file))
            {
                string[] allLines = File.ReadAllLines(file);
                foreach (var line in allLines)
                {
                    var res = rgx.Replace(line, newValue);
                    // A line counts as changed only when the text differs, so replacing a match
                    // with the same text does not count.
                    didReplace |= res != line;
                    updatedLines.Add(res);
                }

                // We don't always expect substitution to happen
                if (expected && !didReplace)
                    throw new TransactionException(this, "No updates were made to file");

                // Rewrites the file even if nothing changed, with WriteAllLines' default encoding
                // and line endings.
                File.WriteAllLines(file, updatedLines.ToArray());
            }
            // We only ignore missing files if skipMissing is true
            else if(!skipMissing)
            {
                throw new TransactionException(this, "Expected file was missing");
            }

        }


        protected override void DoUnwind()
        {
        }
    }
}
