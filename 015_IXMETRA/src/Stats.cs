using System;
using System.Linq;
using System.Text;

namespace IXMETRA
{
  /// <summary>
  /// Running statistics kept as sums of offsets from a reference, the first value seen. Sigma is
  /// the sum of (x - reference) and sigma2 the sum of their squares; keeping values near zero
  /// limits cancellation in the variance.
  /// </summary>
  public class Stats : IStats
  {
    private int ident;
    private int count;
    private double reference;
    private double sigma;
    private double sigma2;
    private double mean;
    private double sd;
    private double min;
    private double max;

    public Stats()
    {
      Zero();
    }

    public Stats(Stats stats)
    {
      Copy(stats);
    }
    
    public int Ident
    {
      get
      {
        return ident;
      }

      set
      {
        ident = value;
      }
    }

    public Stats Clone()
    {
      return new Stats(this);
    }

    /// <summary>
    ///   Zeros this instance of the object.
    /// </summary>
    public void Zero()
    {
      ident = 0;
      count = 0;
      reference = 0.0;
      sigma = 0.0;
      sigma2 = 0.0;
      mean = 0.0;
      sd = 0.0;
      min = 0.0;
      max = 0.0;
    }

    /// <summary>
    ///   Copies the specified stats.
    /// </summary>
    /// <param name="stats">
    ///   The statistics.
    /// </param>
    public void Copy(Stats stats)
    {
      ident = stats.Ident;
      count = stats.count;
      reference = stats.reference;
      sigma = stats.sigma;
      sigma2 = stats.sigma2;
      mean = stats.mean;
      sd = stats.sd;
      min = stats.min;
      max = stats.max;
    }

    /// <summary>
    ///   Updates the statistics with a new value.
    /// </summary>
    /// <param name="value">
    ///   The new value.
    /// </param>
    public void Update(double value)
    {
      if (count == 0)
      {
        // The first value fixes the reference and starts min and max, so the zeros left by Zero
        // are never compared.
        reference = value;
        max = value;
        min = value;
      }

      double temp = value - reference;

      count += 1;
      sigma += temp;
      sigma2 += temp * temp;

      // Values 10 then 12 give reference 10, sigma 2, sigma2 4 and mean 2 / 2 + 10 = 11.
      mean = (sigma / count) + reference;
      sd = Number.CalcSampleSD(count, sigma, sigma2);

      if (value > max)
      {
        max = value;
      }
      if (value < min)
      {
        min = value;
      }
    }

    /// <summary>
    ///   Addes the specified stats.
    /// </summary>
    /// <param name="stats">
    ///   The statistics to add.
    /// </param>
    public void Add(Stats stats)
    {
      // An empty operand changes nothing, Ident included.
      if (stats.count == 0)
      {
        return;
      }

      if (count == 0)
      {
        // Taking a copy also takes the other Ident.
        Copy(stats);
        return;
      }

      // Re-expresses the other sums about this reference. With d the other reference minus ours,
      // each offset grows by d, so sigma gains n·d and sigma2 gains n·d² + 2·d·sigma. Merging {10,
      // 12} with {20}: d = 10, sigma 2 to 12, sigma2 4 to 104, count 3, mean 12 / 3 + 10 = 14.
      double delRef = stats.reference - reference;

      this.sigma += (delRef * stats.count + stats.sigma);
      this.sigma2 += (delRef * delRef * stats.count + 2.0 * delRef * stats.sigma + stats.sigma2);
      // The mean below must divide by the combined count.
      this.count += stats.count;

      this.mean = (this.sigma / count) + this.reference;
      this.sd = Number.CalcSampleSD(count, this.sigma, this.sigma2);
      if (stats.max > max)
      {
        this.max = stats.max;
      }
      if (stats.min < min)
      {
        this.min = stats.min;
      }
    }

    public static Stats operator +(Stats one, Stats two)
    {
      // Works on a clone so neither operand changes; the Ident comes from one unless one is empty.
      Stats result = one.Clone();
      result.Add(two);
      return result;
    }

    /// <summary>
    ///   Gets the count of samples.
    /// </summary>
    public int Count
    {
      get
      {
        return count;
      }
    }

    /// <summary>
    ///   Gets the mean.
    /// </summary>
    public double Mean
    {
      get
      {
        return mean;
      }
    }

    /// <summary>
    ///   Gets the sample standard deviation.
    /// </summary>
    public double SD
    {
      get
      {
        return sd;
      }
    }

    /// <summary>
    ///   Returns the sample variance.
    /// </summary>
    public double Variance
    {
      get
      {
        // Sample variance rebuilt from the stored sd.
        return sd * sd;
      }
    }

    /// <summary>
    ///   Gets the maximum value.
    /// </summary>
    public double Max
    {
      get
      {
        return max;
      }
    }

    /// <summary>
    ///   Gets the minimum value.
    /// </summary>
    public double Min
    {
      get
      {
        return min;
      }
    }

    /// <summary>
    ///   Returns a <see cref="System.String" /> that represents this instance.
    /// </summary>
    /// <returns>
    ///   A <see cref="System.String" /> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return String.Format("{0} {1:f3} {2:f3} [{3:f3}, {4:f3}]", count, mean, sd, min, max);
    }

    public string XLString()
    {
      return this.XLString(3);
    }

    public string XLString(int dp)
    {
      // Columns follow the XLTitle order, tab separated, with numbers printed to dp decimals.
      StringBuilder sb = new StringBuilder();
      sb.Capacity = 100;

      sb.Append(count.ToString());
      sb.Append('\t');
      sb.Append(Number.Print(mean, dp));
      sb.Append('\t');
      sb.Append(Number.Print(sd, dp));
      sb.Append('\t');
      sb.Append(Number.Print(min, dp));
      sb.Append('\t');
      sb.Append(Number.Print(max, dp));

      return sb.ToString();
    }

    public static string XLTitle
    {
      get
      {
        return "Count\tMean\tSD\tMinimum\tMaximum";
      }
    }

    /// <summary>
    ///   Gets the reference.
    /// </summary>
    public double Reference
    {
      get
      {
        return reference;
      }
    }

    /// <summary>
    ///   Gets sigma.
    /// </summary>
    public double Sigma
    {
      get
      {
        return sigma;
      }
    }

    /// <summary>
    ///   Gets sigma^2.
    /// </summary>
    public double Sigma2
    {
      get
      {
        return sigma2;
      }
    }

  }
}
