using System;
using System.Linq;
using IXMETRA;

namespace Lorlerix.Device.SeptentrioAsteRx
{
    /// <summary>
    /// Calculates the Inverse Error Function ErfInv(x)
    /// </summary>
    /// <remarks>
    /// Using the Taylor expansion formula
    /// http://www.wikiwand.com/en/Error_function#/Inverse_functions
    /// </remarks>
    public static class ErfInvCalc
    {

        // DefaultTerms was chosen an experimental value of 10
        // The running time of ErfInv is proportional to terms.
        public const int DefaultTerms = 10;

        #region internals
        /// <summary>
        /// Not synchronised; calling SetTerms while ErfInv runs can mix the term count with an
        /// array of a different length.
        /// </summary>
        private static int nTerm;
        private static double[] c;
        #endregion

        static ErfInvCalc()
        {
            SetTerms(DefaultTerms);
        }

        /// <summary>
        /// Use this method to affect precision vs speed.
        /// </summary>
        public static void SetTerms(int _nTerm)
        {
            nTerm = _nTerm;
            c = new double[_nTerm];
            c[0] = 1;
            // Each c[i] depends on c[0] to c[i-1], so they must be filled in ascending order.
            for (int i = 1; i < c.Length; i++)
            {
                c[i] = CalcNum(i);
            }
        }

        /// <summary>
        /// Estimates ErfInv(x) by factorial expansion. Calculates each term, adds them up and returns the total.
        /// </summary>
        /// <returns>ErfInv(x)</returns>
        public static double ErfInv(double x)
        {
            double root = 0;
            // for each term up to nTerm:
            for (int n = 0; n < nTerm; n++)
            {
                root += CalcTerm(x, n);       // add the value ErfInv value to root
            }
            return root;                     // return the root.
        }

        /// <summary>
        /// Calculates the value of the nth term, referring to c[n]
        /// </summary>
        /// <returns>the term at index n</returns>
        private static double CalcTerm(double x, int n)
        {
            double nchose = c[n];
            // Term n = c[n]/(2n+1) · (sqrt(pi)/2 · x)^(2n+1); for n=0 this is sqrt(pi)/2 · x.
            double term = (nchose / ((2 * n) + 1)) * Math.Pow(((Number.Root(Math.PI) / 2) * x), ((2 * n) + 1));
            return term;
        }

        /// <summary>
        /// Calculates the coefficient using the average of the previous x² polynomial values
        /// </summary>
        private static double CalcNum(int n)
        {
            double num = 1;
            if (n == 0)                     // 1st term is always 1.
                return num;
            double temp = 0;                // used to store the total in the sum expansion
            for (int k = 0; k < n; k++)     // increment from k=0 to k=n-1
            {
                // With c[0]=1, n=1 gives 1·1/(1·1) = 1, and n=2 gives 1/1 + 1/6 = 7/6.
                temp = temp + (c[k] * c[n - 1 - k]) / ((k + 1) * (2 * k + 1)); //sum of two polynomial expansions
            }
            return temp;
        }
    }
}
