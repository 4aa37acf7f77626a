using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace IXMETRA.LinearAlgebra
{
  /// <summary>
  ///   This CLASS represents a general vector. It can be one of three types:
  ///   Null, Standard (represents an actual array), or Const (repeats a value).
  /// </summary>
  public class Vector : IEnumerable<double>
  {
    /// <summary>
    /// Null here is what IsNull reports; an existing vector of size 0 is a different state.
    /// </summary>
    private IVector vector;

    public Vector()
    {
      vector = null;
    }

    /// <summary>
    ///   Initializes a new instance of the Vector class.
    /// </summary>
    /// <param name="size">Size of the vector.</param>
    public Vector(int size)
    {
      vector = new StandardVector(size);
    }

    /// <summary>
    ///   Initializes a new instance of the Vector class.
    /// </summary>
    /// <param name="data">The data.</param>
    public Vector(double[] data)
    {
      vector = new StandardVector(data);
    }

    /// <summary>
    ///   Initializes a new instance of the Vector class.
    /// </summary>
    /// <param name="body">The body.</param>
    public Vector(IVector body)
    {
      vector = new StandardVector(body);
    }

    /// <summary>
    ///   Initializes a new instance of the Vector class. May return a copy of or
    ///   the negative of an existing vector.
    /// </summary>
    /// <param name="inVector">The vector to be used.</param>
    /// <param name="negate">
    ///   if set to <c>true</c> [negate].
    /// </param>
    public Vector(Vector inVector, bool negate)
    {
      // A null source leaves this vector null. Negation wraps the source's storage rather than
      // copying it; the plain branch makes an independent copy.
      if (inVector.IsNull)
      {
        return;
      }
      if (negate)
      {
        vector = inVector.vector.Minus();
      }
      else
      {
        vector = inVector.vector.Clone();
      }
    }

    /// <summary>
    ///   Clones this instance.
    /// </summary>
    /// <returns>
    ///   A copy.
    /// </returns>
    public Vector Clone()
    {
      return new Vector(this, false);
    }

    /// <summary>
    ///   Returns the negative.
    /// </summary>
    /// <param name="vect">The vect.</param>
    /// <returns>The negative.</returns>
    public static Vector operator -(Vector vect)
    {
      // The result shares storage with vect, as in the constructor.
      return new Vector(vect, true);
    }

    /// <summary>
    ///   Adds the given vector to this vector.
    /// </summary>
    /// <param name="inVector">The vector to add.</param>
    public void AddTo(Vector inVector)
    {
      Vector.AddTo(this, inVector);
    }

    /// <summary>
    ///   Adds one vector to another.
    /// </summary>
    /// <param name="lhs">The left hand side.</param>
    /// <param name="rhs">The right hand side.</param>
    public static void AddTo(Vector lhs, Vector rhs)
    {
      if (lhs.IsNull)
      {
        // The null side takes the other's underlying vector by reference. Both now share storage,
        // so later in-place additions to lhs also change rhs.
        lhs.vector = rhs.vector;
        return;
      }
      if (rhs.Exists)
      {
        IVector result = lhs.vector.IncreaseBy(rhs.vector);
        // A null result means IncreaseBy updated lhs in place.
        if (result != null)
        {
          lhs.vector = result;
        }
      }
    }

    public static Vector Add(Vector one, Vector two)
    {
      // When either operand is null, the other is returned itself rather than a copy, so the
      // result aliases it. Otherwise one is cloned, leaving both inputs unchanged; two needs at
      // least one's size.
      if (one.IsNull)
      {
        return two;
      }
      if (two.IsNull)
      {
        return one;
      }
      Vector result=one.Clone();
      result.AddTo(two);
      return result;
    }

    /// <summary>
    ///   Returns the sum of the two vectors.
    /// </summary>
    /// <param name="one">
    ///   The lhs vector.
    /// </param>
    /// <param name="two">
    ///   The rhs vector.
    /// </param>
    /// <returns>
    ///   The sum.
    /// </returns>
    public static Vector operator +(Vector one, Vector two)
    {
      return Vector.Add(one, two);
    }

    /// <summary>
    ///   Returns the difference between one and two.
    /// </summary>
    /// <param name="one">
    ///   The lhs vector.
    /// </param>
    /// <param name="two">
    ///   The rhs vector.
    /// </param>
    /// <returns>
    ///   The difference.
    /// </returns>
    public static Vector operator -(Vector one, Vector two)
    {
      // The negation of two is a view over two's storage. When one is null, the returned vector is
      // that view, and writes to it change two.
      return Vector.Add(one, -two);
    }

    /// <summary>
    ///   Gets a value indicating whether this instance is null.
    /// </summary>
    public bool IsNull
    {
      get
      {
        return vector == null;
      }
    }

    /// <summary>
    ///   Gets a value indicating whether this instance exists, opposite of IsNull.
    /// </summary>
    public bool Exists
    {
      get
      {
        return !(vector == null);
      }
    }

    /// <summary>
    ///   Gets the size.
    /// </summary>
    public int Size
    {
      get
      {
        if (!this.Exists)
        {
          return 0;
        }

        return vector.Size;
      }
    }

    /// <summary>
    ///   Gets or sets the i-th entry in the vector.
    /// </summary>
    /// <param name="i">The index.</param>
    public double this[int i]
    {
      get
      {
        return GetValue(i);
      }

      set
      {
        SetValue(i, value);
      }
    }

    public double Dot(Vector inVector)
    {
      // Null operands and mismatched sizes give 0 instead of an error, so a zero result alone does
      // not mean the vectors are orthogonal.
      if (IsNull || inVector.IsNull)
      {
        return 0.0;
      }
      if (Size != inVector.Size)
      {
        return 0.0;
      }

      int siz = Size;
      double result = 0.0;

      for (int i = 0; i < siz; i++)
      {
        result += vector[i] * inVector[i];
      }

      return result;
    }

    public Matrix VTV()
    {
      // Outer product v times v transposed. Only entries with j >= i are written; for [1, 2] these
      // are (0,0) = 1, (0,1) = 2 and (1,1) = 4. A null vector gives an empty Matrix.
      if (IsNull)
      {
        return new Matrix();
      }

      int size = vector.Size;
      Matrix result = Matrix.CreateSymmetric(size);

      for (int i = 0; i < size; i++)
      {
        for (int j = i; j < size; j++)
        {
          result[i, j] = vector[i] * vector[j];
        }
      }

      return result;
    }

    /// <summary>
    ///   Gets the norm of this vector.
    /// </summary>
    public double Norm
    {
      get
      {
        // This is the largest absolute entry, not the Euclidean length: [3, -4] has Norm 4 but
        // Magnitude 5. Null and empty vectors give 0.
        if (IsNull)
        {
          return 0;
        }

        int siz = Size;
        double result = 0.0;

        for (int i = 0; i < siz; i++)
        {
          double value = vector[i];
          double vabs = (value < 0.0 ? -value : value);
          if (vabs > result)
          {
            result = vabs;
          }
        }

        return result;
      }
    }

    /// <summary>
    ///   Returns the magnitude squared.
    /// </summary>
    public double Magnitude2
    {
      get
      {
        // Sum of squares, so [3, -4] gives 25; Magnitude takes its root.
        if (IsNull)
        {
          return 0.0;
        }

        int siz = Size;
        double result = 0.0;

        for (int i = 0; i < siz; i++)
        {
          double tv = vector[i];
          result += tv * tv;
        }

        return result;
      }
    }

    /// <summary>
    ///   Returns the vector magnitude.
    /// </summary>
    public double Magnitude
    {
      get
      {
        return Number.Root(this.Magnitude2);
      }
    }

    /// <summary>
    ///   Resets this vector to null.
    /// </summary>
    public void Reset()
    {
      vector = null;
    }

    /// <summary>
    /// Gets the given value in the vector.
    /// </summary>
    /// <param name="i">The index.</param>
    /// <returns>The i-th value.</returns>
    public double GetValue(int i)
    {
      // A null vector reads as 0 at every index, with no bounds check.
      if (!IsNull)
      {
        return vector[i];
      }
      return 0.0;
    }

    /// <summary>
    ///   Sets the given entry in the vector. The vector must not be null.
    /// </summary>
    /// <param name="i">The index.</param>
    /// <param name="value">The value.</param>
    public void SetValue(int i, double value)
    {
      // Writes to a null vector are dropped silently; an existing vector passes i on to its
      // storage.
      if (IsNull)
      {
        return;
      }
      vector[i] = value;
    }

    /// <summary>
    ///   Increments the value.
    /// </summary>
    /// <param name="i">
    ///   The index.
    /// </param>
    /// <param name="dValue">
    ///   The d value.
    /// </param>
    public void IncrementValue(int i, double dValue)
    {
      // Like SetValue, this does nothing on a null vector.
      if (IsNull)
      {
        return;
      }
      vector[i] = vector[i] + dValue;
    }

    public void SetAllZero()
    {
      SetAllTo(0.0);
    }

    public void SetAllTo(double value)
    {
      // A null vector stays null, so SetAllZero never creates storage.
      if (IsNull)
      {
        return;
      }
      int siz = Size;
      for (int i = 0; i < siz; i++)
      {
        vector[i] = value;
      }
    }

    /// <summary>
    ///   Returns the null vector.
    /// </summary>
    public static Vector Null
    {
      get
      {
        return new Vector();
      }
    }

    /// <summary>
    ///   Returns a zero vector of given size
    /// </summary>
    /// <param name="size">
    ///   The vector size.
    /// </param>
    /// <returns>
    ///   A new vector.
    /// </returns>
    public static Vector GetZero(int size)
    {
      // Entries start at zero. A negative size is clamped to zero by the storage, giving an empty
      // vector that exists, which differs from Null.
      return new Vector(size);
    }

    /// <summary>
    ///   Converts vector to a string.
    /// </summary>
    /// <returns>
    ///   The converted string.
    /// </returns>
    public override string ToString()
    {
      if (IsNull)
      {
        return "[ null ]";
      }

      StringBuilder result = new StringBuilder();

      result.Append("[");
      int len = vector.Size;

      // At most six entries are listed, then the count left out: ten entries print six values
      // followed by " ... (4)".
      if (len > 6)
      {
        for (int i = 0; i < 6; i++)
        {
          result.Append(String.Format(" {0}", vector[i]));
        }
        result.Append(String.Format(" ... ({0})", (len - 6)));
      }
      else
      {
        for (int i = 0; i < len; i++)
        {
          result.Append(String.Format(" {0}", vector[i]));
        }
      }

      result.Append(" ]");
      return result.ToString();
    }

    /// <summary>
    ///   Prints the vector.
    /// </summary>
    /// <param name="name">
    ///   The name of the vector.
    /// </param>
    /// <param name="front">
    ///   The number of digits before the decimal point is not less than this number.
    /// </param>
    /// <param name="dp">
    ///   The number of digits after the decimal point is no more than this number.
    /// </param>
    /// <returns>
    ///   The printed string.
    /// </returns>
    public string PrintVert(string name, int front, int dp)
    {
      if (IsNull)
      {
        if (String.IsNullOrEmpty(name))
        {
          return "[ null ]";
        }
        else
        {
          return name + " = [ null ]";
        }
      }

      string format = Utility.CreateFormatString(0, front, dp, false) + " ";
      // The width estimate is front digits, plus the point and dp decimals when dp > 0. With front
      // 3 and dp 2 it is 6, so four entries reserve 4 * 12 + name length + 10 characters. It only
      // presizes the builder.
      int space = front;
      if (dp > 0)
      {
        space += 1 + dp;
      }

      int size = this.Size;

      StringBuilder result = new StringBuilder();
      result.Capacity = (size * (space + 6)) + (name == null ? 0 : name.Length) + 10;

      if (!String.IsNullOrEmpty(name))
      {
        result.AppendLine(name + ":");
      }

      // One row per entry, each value framed by bars and followed by the format's trailing space.
      for (int i = 0; i < size; i++)
      {
        result.Append("| ");
        result.AppendFormat(format, GetValue(i));
        result.Append("|");
        result.AppendLine();
      }

      return result.ToString();
    }

    /// <summary>
    ///   Prints the vector.
    /// </summary>
    /// <param name="name">
    ///   The name of the vector.
    /// </param>
    /// <param name="front">
    ///   The number of digits before the decimal point is not less than this number.
    /// </param>
    /// <param name="dp">
    ///   The number of digits after the decimal point is no more than this number.
    /// </param>
    /// <returns>
    ///   The printed string.
    /// </returns>
    public string PrintHoriz(string name, int front, int dp)
    {
      if (IsNull)
      {
        if (String.IsNullOrEmpty(name))
        {
          return "[ null ]";
        }
        else
        {
          return name + " = [ null ]";
        }
      }

      string format = Utility.CreateFormatString(0, front, dp, false) + " ";
      int space = front;
      if (dp > 0)
      {
        space += 1 + dp;
      }

      int size = this.Size;

      StringBuilder result = new StringBuilder();
      result.Capacity = (size * (space + 6)) + (name == null ? 0 : name.Length) + 10;

      if (!String.IsNullOrEmpty(name))
      {
        // The name prefix carries the opening bar; values are separated by the format's trailing
        // space, and one closing bar ends the line.
        result.Append(name + ": | ");
      }

      for (int i = 0; i < size; i++)
      {
        result.AppendFormat(format, GetValue(i));
      }
      result.Append("|");

      return result.ToString();
    }

    #region IEnumerable<double> Members

    public IEnumerator<double> GetEnumerator()
    {
      // Values are read lazily during iteration, so later writes show through; the size is fixed
      // when iteration starts. A null vector yields nothing.
      if (Exists)
      {
        int size = vector.Size;
        for (int i = 0; i < size; i++)
        {
          yield return vector[i];
        }
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    #endregion
  }
}
