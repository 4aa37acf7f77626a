/*
 * Base class for install steps: subclasses supply DoExecute and DoUnwind, and callers go through
 * Execute and Unwind, which throw until an Installer is assigned to Context. Each transaction
 * keeps its own copy of the parameters, so changes it makes do not reach the caller's dictionary.
 */
using System;
using System.Collections.Generic;
using Lorlerix.Utils;

namespace Install
{
    public abstract class Transaction
    {
        protected abstract void DoExecute();
        protected abstract void DoUnwind();
        
        public Transaction(string name, IDictionary<string, string> parameters)
        {
            Name = name;
            // Make a copy of the parameters so we don't accidentally modify caller's copy
            Parameters = new Dictionary<string, string>(parameters);
            Context = null;            
        }
        
        public string Name { get; private set; }
        public IDictionary<string, string> Parameters { get; private set; }
        public Installer Context { get; set; }
        public bool CanFail { get; private set; }

        public void Execute()
        {
            if (Context == null)
            {
                throw new TransactionException(this, "No installation context defined");
            }
            // CanFail is set only here, and only when canfail is exactly the lowercase string
            // "true".
            CanFail = GetParameter("canfail", "false") == "true";
            DoExecute();
        }
        public void Unwind()
        {
            if (Context == null)
            {
                throw new TransactionException(this, "No installation context defined");
            }
            // Nothing checks that Execute ran, so DoUnwind may see fields still at their initial
            // values.
            DoUnwind();
        }
        
        protected string GetParameter(string parameter, string defaultValue)
        {
            return (Parameters.ContainsKey(parameter)) ? Parameters[parameter] : defaultValue;
        }
        protected static void AssertParameters(IDictionary<string, string> parameters, params string[] assertions)
        {
            foreach (string assertion in assertions)
            {
                if (!parameters.ContainsKey(assertion))
                {
                    // The missing key is passed as the exception's parameter name.
                    throw new ArgumentException("Input parameter not defined", assertion);
                }
            }
        }
        
        /// <summary>
        /// Has the StreamOutHandler shape so it can be passed to Utils.Execute, and logs each
        /// program line at Detailed level.
        /// </summary>
        protected void LogOutput(ProcessStarter processStarter, string text)
        {
            Utils.Log(LogVerbosity.Detailed, "Program output: " + text);
        }
        
        public override string ToString()
        {
            return Name;
        }
    }
}
