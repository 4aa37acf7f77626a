  namespace IXMETRA.LinearAlgebra
  {
  /// <summary>
  /// A view that negates the wrapped data on read and write without copying it, so a change on
  /// either side shows through the other with the opposite sign.
  /// </summary>
  public class MinusVectorData : IVectorData
  {
    private IVectorData data;

    public MinusVectorData(IVectorData _data)
    {
      data = _data;
    }

    public virtual bool IsConst
    {
      get
      {
        return data.IsConst;
      }
    }

    public virtual int Size
    {
      get
      {
        return data.Size;
      }
    }

    public virtual double GetValue(int i)
    {
      return -data.GetValue(i);
    }

    public virtual void SetValue(int i, double value)
    {
      // Stores the negation so that a later GetValue on this view returns the value just written.
      data.SetValue(i, -value);
    }
  }

  /// <summary>
  /// Array-backed storage. A size of zero is kept as a null array, and every path that empties the
  /// vector sets the array back to null.
  /// </summary>
  public class VectorData : IVectorData
  {
    /// <summary>
    ///   Data array.
    /// </summary>
    private double[] data;

    /// <summary>
    ///   Empty constructor.
    /// </summary>
    public VectorData()
    {
      SetSize(0);
    }

    /// <summary>
    ///   Initializes a new instance of the vector data class.
    /// </summary>
    /// <param name="size">Size of the array.</param>
    public VectorData(int size)
    {
      SetSize(size);
    }

    /// <summary>
    ///   Initializes a new instance of the vector data class.
    /// </summary>
    /// <param name="_data">Data array.</param>
    public VectorData(double[] _data)
    {
      Set(_data);
    }

    public VectorData(IVector vector)
    {
      Set(vector);
    }

    /// <summary>
    /// Always copies, so the caller's array is never kept. When the size is unchanged, the existing
    /// array is overwritten in place rather than replaced.
    /// </summary>
    public void Set(double[] newData)
    {
      int newSize = newData.Length;
      int oldSize = Size;
      if (newSize == oldSize)
      {
        for (int i = 0; i < newSize; i++)
        {
          data[i] = newData[i];
        }
        return;
      }
      if (newSize == 0)
      {
        data = null;
        return;
      }
      data = new double[newSize];
      for (int i = 0; i < newSize; i++)
      {
        data[i] = newData[i];
      }
    }

    public void Set(IVector vector)
    {
      int tSize = vector.Size;
      if (tSize == 0)
      {
        data = null;
        return;
      }
      // Entries are gathered into a new array first; Set then copies them into storage of the
      // matching size.
      double[] result = new double[tSize];
      for (int i = 0; i < tSize; i++)
      {
        result[i] = vector[i];
      }
      Set(result);
    }

    /// <summary>
    ///   Gets a value indicating whether is constant.
    /// </summary>
    public virtual bool IsConst
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    ///   Gets or sets the size.
    /// </summary>
    public virtual int Size
    {
      get
      {
        if (data == null)
        {
          return 0;
        }
        return data.Length;
      }

      set
      {
        SetSize(value);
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

    /// <summary>
    ///   Gets the i-th entry in the vector.
    /// </summary>
    /// <param name="i">The index.</param>
    /// <returns>The i-th value.</returns>
    public virtual double GetValue(int i)
    {
      // Indexes outside 0 to Size - 1 throw; an empty instance has no array at all.
      return data[i];
    }

    /// <summary>
    /// Sets the given entry in the vector.
    /// </summary>
    /// <param name="i">The index.</param>
    /// <param name="value">The value.</param>
    public virtual void SetValue(int i, double value)
    {
      data[i] = value;
    }

    /// <summary>
    /// Set the size of vector
    /// </summary>
    /// <param name="size">size of vector</param>
    public void SetSize(int size)
    {
      // Negative sizes count as zero. Shrinking keeps the leading entries and growing pads with
      // zeros: [1, 2, 3] resized to 5 gives [1, 2, 3, 0, 0], and resized to 2 gives [1, 2].
      if (size < 0)
      {
        size = 0;
      }
      int oldSiz = Size;
      if (size == oldSiz)
      {
        return;
      }
      // An empty vector holds no array; Size reports 0 for a null array.
      if (size == 0)
      {
        data = null;
        return;
      }

      double[] newData = new double[size];
      int curr = size < oldSiz ? size : oldSiz;
      for (int i = 0; i < curr; i++)
      {
        newData[i] = data[i];
      }
      for (int i = curr; i < size; i++)
      {
        newData[i] = 0.0;
      }
      data = newData;
    }
  }

  public class StandardVector : IVector
  {
    private IVectorData data;

    public StandardVector()
    {
      data = new VectorData();
    }

    /// <summary>
    ///   Initializes a new instance of the standard vector class.
    /// </summary>
    /// <param name="size">The size.</param>
    public StandardVector(int size)
    {
      data = new VectorData(size);
    }

    /// <summary>
    ///   Initializes a new instance of the standard vector class.
    /// </summary>
    /// <param name="arrayData">The array data.</param>
    public StandardVector(double[] arrayData)
    {
      data = new VectorData(arrayData);
    }

    /// <summary>
    ///   Initializes a new instance of the standard vector class.
    /// </summary>
    /// <param name="_data">The vector data.</param>
    public StandardVector(IVectorData _data)
    {
      // Keeps the given data without copying, so writes through this vector reach it.
      data = _data;
    }

    public StandardVector(IVector vector)
    {
      data = new VectorData(vector);
    }

    public virtual IVector Clone()
    {
      // The cast selects the copying constructor, so the clone owns separate values.
      return new StandardVector((IVector)this);
    }

    public virtual IVector Minus()
    {
      // Negated view over the same storage: writing through the result changes this vector with
      // the opposite sign.
      return new StandardVector((IVectorData)new MinusVectorData(data));
    }

    /// <summary>
    ///   Gets the size .
    /// </summary>
    public virtual int Size
    {
      get
      {
        return data.Size;
      }
    }

    /// <summary>
    ///   Gets or sets the element.
    /// </summary>
    /// <param name="i">The index.</param>
    public virtual double this[int i]
    {
      get
      {
        return data.GetValue(i);
      }

      set
      {
        data.SetValue(i, value);
      }
    }

    /// <summary>
    ///   Increments the vector with this one.
    /// </summary>
    /// <param name="toAdd">The vector to add.</param>
    public virtual IVector IncreaseBy(IVector toAdd)
    {
      // Adds in place over this vector's size, so toAdd needs at least that many entries.
      // Returning null tells the caller that no new vector replaced this one.
      int tSize = Size;
      for (int i = 0; i < tSize; i++)
      {
        data.SetValue(i, data.GetValue(i) + toAdd[i]);
      }
      return null;
    }
  }
  }
