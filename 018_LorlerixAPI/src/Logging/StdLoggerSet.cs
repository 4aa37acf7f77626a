/*
 * A plain list-backed logger set. Add appends one logger or many, and the indexer and enumeration
 * expose them in insertion order.
 */
using System.Collections.Generic;
namespace Lorlerix.API.Logging
{
    public class StdLoggerSet :
        ILoggerSet
    {
        private List<ILogger> loggers = new List<ILogger>();
        public StdLoggerSet()
        {
        }
        public StdLoggerSet(IEnumerable<ILogger> initialLoggers)
        {
            this.Add(initialLoggers);
        }
        public void Add(ILogger logger)
        {
            loggers.Add(logger);
        }
        /// <summary>
        /// The parameter shadows the field, hence this.loggers. A null sequence makes AddRange
        /// throw ArgumentNullException.
        /// </summary>
        public void Add(IEnumerable<ILogger> loggers)
        {
            this.loggers.AddRange(loggers);
        }
        public int Count
        {
            get { return loggers.Count; }
        }
        /// <summary>
        /// An out-of-range index throws, as the List indexer does.
        /// </summary>
        public ILogger this[int index]
        {
            get { return loggers[index]; }
        }

        /// <summary>
        /// Returns the List enumerator itself, which throws if loggers are added while enumerating.
        /// </summary>
        public System.Collections.Generic.IEnumerator<ILogger> GetEnumerator()
        {
            return loggers.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return loggers.GetEnumerator();
        }
    }
}
