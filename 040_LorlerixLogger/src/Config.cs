using System;
using System.Collections;
using System.Collections.Generic;

namespace Lorlerix.Logger
{
    /// <summary>
    /// The inputs the logger records, kept as XML at Settings.ConfigPath. Every change raises
    /// Changed.
    /// </summary>
    public class Config : IEnumerable<InputConfig>
    {
        private List<InputConfig> inputs = new List<InputConfig>();

        public event EventHandler Changed;

        public void Add(InputConfig input)
        {
            inputs.Add(input);
            OnChanged();
        }

        /// <summary>
        /// Replaces the entry the edited copy was made from.
        /// </summary>
        public void Update(InputConfig copy)
        {
            int i = inputs.IndexOf(copy.Source);
            if (i < 0) return;
            inputs[i] = copy;
            OnChanged();
        }

        public void Remove(InputConfig input)
        {
            if (inputs.Remove(input))
                OnChanged();
        }

        public IEnumerator<InputConfig> GetEnumerator()
        {
            return inputs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return inputs.GetEnumerator();
        }

        protected void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
