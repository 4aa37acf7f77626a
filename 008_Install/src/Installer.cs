using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace Install
{
    /// <summary>
    /// The run context of one script: the folder relative paths are taken from, and its steps in
    /// order. A step that fails (and may not fail) stops the run; with AutoRewind that step and all
    /// before it are unwound, last first.
    /// </summary>
    public class Installer
    {
        /// <summary>
        /// Script element name -> the step class's Constructor.
        /// </summary>
        private static readonly Dictionary<string, Func<string, IDictionary<string, string>, Transaction>> constructors =
            new Dictionary<string, Func<string, IDictionary<string, string>, Transaction>>
            {
                { "Backup", BackupTransaction.Constructor },
                { "Cleanup", CleanupTransaction.Constructor },
                { "Copy", CopyTransaction.Constructor },
                { "CopyExisting", CopyExistingTransaction.Constructor },
                { "CreateTree", CreateTreeTransaction.Constructor },
                { "EnsureAccess", EnsureAccessTransaction.Constructor },
                { "Exec", ExecTransaction.Constructor },
                { "Firewall", FirewallTransaction.Constructor },
                { "KillProcess", KillProcessTransaction.Constructor },
                { "MergeContent", MergeContentTransaction.Constructor },
                { "Regex", RegexTransaction.Constructor },
                { "Remove", RemoveTransaction.Constructor },
                { "RemoveReadOnly", RemoveReadOnlyTransaction.Constructor },
                { "ReplaceContent", ReplaceContentTransaction.Constructor },
                { "ServiceInstaller", ServiceInstallerTransaction.Constructor },
                { "XmlUpdate", XmlUpdateTransaction.Constructor },
            };

        public Installer(string inputFolder)
        {
            InputFolder = inputFolder;
            Transactions = new List<Transaction>();
            AutoRewind = true;
        }

        public string InputFolder { get; private set; }
        public List<Transaction> Transactions { get; private set; }
        public bool AutoRewind { get; set; }

        /// <summary>
        /// Asked when a step fails: Retry runs it again, Ignore goes on with the next step, anything
        /// else stops the run. Not set: the run stops.
        /// </summary>
        public Func<Transaction, Exception, DialogResult> StepFailed { get; set; }

        /// <summary>
        /// Reads a script: XML whose root holds one element per step, named after the step type;
        /// its attributes are the step's parameters, except "name", which names the step, e.g.
        /// &lt;Install&gt;&lt;Backup name="keep config" source="config" /&gt;&lt;/Install&gt;.
        /// </summary>
        public static Installer Load(string scriptFile, string inputFolder)
        {
            Installer installer = new Installer(inputFolder);
            XmlDocument script = new XmlDocument();
            script.XmlResolver = null;
            script.Load(scriptFile);
            foreach (XmlNode node in script.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                Func<string, IDictionary<string, string>, Transaction> constructor;
                if (!constructors.TryGetValue(element.Name, out constructor))
                    throw new ArgumentException("Unknown step '" + element.Name + "' in " + scriptFile);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                foreach (XmlAttribute attribute in element.Attributes)
                    parameters[attribute.Name] = attribute.Value;
                string name = element.Name + " " + (installer.Transactions.Count + 1);
                if (parameters.ContainsKey("name"))
                {
                    name = parameters["name"];
                    parameters.Remove("name");
                }
                Transaction step = constructor(name, parameters);
                step.Context = installer;
                installer.Transactions.Add(step);
            }
            return installer;
        }

        /// <summary>
        /// Executes the steps in order. True when every step that may not fail has succeeded.
        /// </summary>
        public bool Run()
        {
            for (int i = 0; i < Transactions.Count; i++)
            {
                Transaction step = Transactions[i];
                Utils.Log(LogVerbosity.Summary, "Executing step '" + step + "'");
                try
                {
                    step.Execute();
                }
                catch (Exception e)
                {
                    Utils.Log(LogVerbosity.Summary, "Step '" + step + "' failed: " + e.Message);
                    Utils.Log(LogVerbosity.Verbose, e.ToString());
                    if (step.CanFail)
                        continue;
                    DialogResult answer = StepFailed == null ? DialogResult.Abort : StepFailed(step, e);
                    if (answer == DialogResult.Retry)
                        i--;
                    else if (answer != DialogResult.Ignore)
                    {
                        if (AutoRewind)
                            Unwind(i);
                        return false;
                    }
                }
            }
            return true;
        }

        private void Unwind(int lastStep)
        {
            for (int i = lastStep; i >= 0; i--)
            {
                Utils.Log(LogVerbosity.Summary, "Unwinding step '" + Transactions[i] + "'");
                try
                {
                    Transactions[i].Unwind();
                }
                catch (Exception e)
                {
                    Utils.Log(LogVerbosity.Summary, "Unwinding step '" + Transactions[i] + "' failed: " + e.Message);
                }
            }
        }
    }
}
