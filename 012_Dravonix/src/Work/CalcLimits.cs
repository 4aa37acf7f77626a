using System;
using IXMETRA;
using System.Xml.Linq;

namespace Dravonix.Work
{
    /// <summary>
    /// Defines the NP and GPS calculation limits in WP2.
    /// </summary>
    public struct CalcLimits : ICalcLimits
    {
        #region Private Fields
        /// <summary>
        /// Accuracy limits for the three correction modes, kept as a value type, so assigning a
        /// CalcLimits copies all three limits.
        /// </summary>
        private double precise;
        private double differential;
        private double standAlone;
        #endregion

        #region Construction, Serialization and Deserialization
        /// <summary>
        /// Creates a new instance of the struct with specified limits values.
        /// </summary>
        /// <param name="precise">The value for the Precise NP and GPS calculation limit.</param>
        /// <param name="differential">The value for the Differential NP and GPS calculation limit.</param>
        /// <param name="standAlone">The value for the StandAlone NP and GPS calculation limit.</param>
        public CalcLimits(double precise, double differential, double standAlone)
        {
            this.precise = precise;
            this.differential = differential;
            this.standAlone = standAlone;
        }

        /// <summary>
        /// Creates a new instance of the struct with the limits values copied from another source.
        /// </summary>
        public CalcLimits(ICalcLimits iCalcLimits)
        {
            // Takes a snapshot of the three values, and later changes to the source are not seen
            // here.
            this.precise = iCalcLimits.Precise;
            this.differential = iCalcLimits.Differential;
            this.standAlone = iCalcLimits.StandAlone;
        }

        /// <summary>
        /// Reads the three limits in a fixed order. A failure part way through can leave the
        /// earlier fields already overwritten. Returns false instead of throwing only when
        /// throwIfFails is false.
        /// </summary>
        public bool ReadContentFrom(XElement element, bool throwIfFails)
        {
            try
            {
                QuickXML reader = QuickXML.Reader(element);
                reader.GetRealValue
                (
                    element,
                    "Precise",
                    true,
                    out this.precise
                );
                reader.GetRealValue
                (
                    element,
                    "Differential",
                    true,
                    out this.differential
                );
                reader.GetRealValue
                (
                    element,
                    "StandAlone",
                    true,
                    out this.standAlone
                );
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the stack trace to this method.
                if (throwIfFails)
                    throw e;
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the tags under the same names that ReadContentFrom expects, so that the output
        /// can be read back.
        /// </summary>
        public void WriteContentTo(XElement element)
        {
            QuickXML writer = QuickXML.Writer(element);
            // The tag names must stay in step with the names used in ReadContentFrom.
            writer.AddRealTag
            (
                element,
                "Precise",
                this.precise
            );
            writer.AddRealTag
            (
                element,
                "Differential",
                this.differential
            );
            writer.AddRealTag
            (
                element,
                "StandAlone",
                this.standAlone
            );
        }
        #endregion

        #region ICalcLimits Implementation
        public double Precise
        {
            get
            {
                return this.precise;
            }
            set
            {
                this.precise = value;
            }
        }

        public double Differential
        {
            get
            {
                return this.differential;
            }
            set
            {
                this.differential = value;
            }
        }

        public double StandAlone
        {
            get
            {
                return this.standAlone;
            }
            set
            {
                this.standAlone = value;
            }
        }
        #endregion
    }
}
