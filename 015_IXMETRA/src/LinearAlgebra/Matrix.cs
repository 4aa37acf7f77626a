/*
 * Dense linear algebra over three storage forms: full rectangular arrays, full square data behind
 * ISquareData, and packed upper-triangle symmetric data behind ISymmetricData. MatrixBase holds
 * all the arithmetic and reaches cells only through GetValue/SetValue, so the same loops run on
 * every form. New results are built by Create, CloneData or an explicit SymmetricMatrix, so the
 * storage form of a result depends on the operation. Matrix wraps one IMatrix as a value and can
 * also be the null matrix.
 */
using System;

namespace IXMETRA.LinearAlgebra
{
   /// <summary>
   /// Square data held in full, row by row.
   /// </summary>
   public class SquareData : ISquareData
   {
      private readonly double[,] data;

      public SquareData(int size) { data = new double[size, size]; }

      public bool IsConst { get { return false; } }
      public int Size { get { return data.GetLength(0); } }
      public double GetValue(int row, int col) { return data[row, col]; }
      public void SetValue(int row, int col, double value) { data[row, col] = value; }
   }

   /// <summary>
   /// Symmetric data: only the upper triangle (col &gt;= row) is stored; the lower half reads
   /// from it.
   /// </summary>
   public class SymmetricData : ISymmetricData
   {
      private readonly int size;
      private readonly double[] data;

      public SymmetricData(int _size)
      {
         size = _size;
         // Packed triangle length: size 3 needs 3*4/2 = 6 doubles, not 9.
         data = new double[size * (size + 1) / 2];
      }

      /// <summary>
      /// Row-major index into the packed upper triangle. For size 3, row 0 uses offsets 0..2 and
      /// row 1 starts at 1*3 - 0 = 3, so (1,2) gives 3 + 1 = 4. Row 2 gives 6 - 1 + 0 = 5, the last
      /// slot.
      /// </summary>
      private int Offset(int row, int col)
      {
         // Swapping the indices makes a lower-half cell (2,0) use the same slot as (0,2), so both
         // halves read and write one value.
         if (row > col)
         {
            int t = row; row = col; col = t;
         }
         return row * size - row * (row - 1) / 2 + (col - row);
      }

      public bool IsConst { get { return false; } }
      public int Size { get { return size; } }
      public double GetUpperValue(int row, int col) { return data[Offset(row, col)]; }
      public void SetUpperValue(int row, int col, double value) { data[Offset(row, col)] = value; }
   }

   /// <summary>
   /// Common matrix arithmetic over GetValue/SetValue; results are new full (or symmetric)
   /// matrices.
   /// </summary>
   public abstract class MatrixBase : IMatrix
   {
      public abstract IMatrix CloneData();
      public virtual bool IsConst { get { return false; } }
      public abstract MatrixType Type { get; }
      public bool IsSquare { get { return NmrRow == NmrCol; } }
      public abstract int NmrRow { get; }
      public abstract int NmrCol { get; }
      public abstract double GetValue(int row, int col);
      public abstract IMatrix SetValue(int row, int col, double value);

      public void SetAllTo(double value)
      {
         for (int r = 0; r < NmrRow; r++)
            for (int c = 0; c < NmrCol; c++)
               SetValue(r, c, value);
      }

      /// <summary>Sets both (row, col) and (col, row).</summary>
      public IMatrix SetSymValue(int row, int col, double value)
      {
         SetValue(row, col, value);
         // The diagonal has no mirror cell. On a SymmetricMatrix both writes hit the same packed
         // slot anyway.
         if (row != col) SetValue(col, row, value);
         return this;
      }

      /// <summary>
      /// Equal sizes always give a full SquareMatrix, so Transpose, Times and TransformBy on a
      /// symmetric input return full storage.
      /// </summary>
      static IMatrix Create(int rows, int cols)
      {
         if (rows == cols) return new SquareMatrix(rows);
         return new RectMatrix(rows, cols);
      }

      public IMatrix Minus()
      {
         // CloneData keeps this matrix's storage form, so the negation of a symmetric matrix stays
         // symmetric.
         IMatrix result = CloneData();
         for (int r = 0; r < NmrRow; r++)
            for (int c = 0; c < NmrCol; c++)
               result.SetValue(r, c, -GetValue(r, c));
         return result;
      }

      public IMatrix Transpose()
      {
         IMatrix result = Create(NmrCol, NmrRow);
         for (int r = 0; r < NmrRow; r++)
            for (int c = 0; c < NmrCol; c++)
               result.SetValue(c, r, GetValue(r, c));
         return result;
      }

      /// <summary>Adds the other matrix into this one and returns this.</summary>
      public IMatrix IncreaseBy(IMatrix toAdd)
      {
         // Works in place and returns this for chaining. Both row and column counts must match
         // exactly.
         if (toAdd.NmrRow != NmrRow || toAdd.NmrCol != NmrCol)
            throw new ArgumentException("Matrix sizes differ", "toAdd");
         for (int r = 0; r < NmrRow; r++)
            for (int c = 0; c < NmrCol; c++)
               SetValue(r, c, GetValue(r, c) + toAdd.GetValue(r, c));
         return this;
      }

      /// <summary>The product this * other.</summary>
      public IMatrix Times(IMatrix other)
      {
         if (NmrCol != other.NmrRow)
            throw new ArgumentException("Matrix sizes do not match", "toTimesBy");
         // An r x k matrix times a k x c matrix gives r x c. The inner loop runs over the shared
         // k.
         IMatrix result = Create(NmrRow, other.NmrCol);
         for (int r = 0; r < NmrRow; r++)
            for (int c = 0; c < other.NmrCol; c++)
            {
               double sum = 0;
               for (int k = 0; k < NmrCol; k++) sum += GetValue(r, k) * other.GetValue(k, c);
               result.SetValue(r, c, sum);
            }
         return result;
      }

      /// <summary>Inverse by Gauss-Jordan elimination with partial pivoting.</summary>
      public IMatrix Inverse()
      {
         if (!IsSquare) throw new InvalidOperationException("Only a square matrix has an inverse");
         int n = NmrRow;
         // Working copies. inv starts as the identity, and every row operation is applied to both,
         // so once a becomes the identity, inv holds the inverse.
         double[,] a = new double[n, n];
         double[,] inv = new double[n, n];
         for (int r = 0; r < n; r++)
         {
            for (int c = 0; c < n; c++) a[r, c] = GetValue(r, c);
            inv[r, r] = 1.0;
         }
         for (int col = 0; col < n; col++)
         {
            // Partial pivoting picks the largest absolute value in this column at or below the
            // diagonal, which limits rounding growth.
            int pivot = col;
            for (int r = col + 1; r < n; r++)
               if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
            // Only an exact zero pivot throws. A near-zero pivot goes on and can give very large
            // values.
            if (a[pivot, col] == 0.0) throw new InvalidOperationException("Matrix is singular");
            // The same row swap must be made in inv, or it would no longer track a.
            if (pivot != col)
            {
               for (int c = 0; c < n; c++)
               {
                  double t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t;
                  t = inv[col, c]; inv[col, c] = inv[pivot, c]; inv[pivot, c] = t;
               }
            }
            // Trace for [[0,2],[1,0]]: column 0 swaps rows, giving a = [[1,0],[0,2]] and inv =
            // [[0,1],[1,0]]. Column 1 divides row 1 by 2, giving inv = [[0,1],[0.5,0]], the
            // inverse.
            double p = a[col, col];
            for (int c = 0; c < n; c++) { a[col, c] /= p; inv[col, c] /= p; }
            for (int r = 0; r < n; r++)
            {
               if (r == col) continue;
               double f = a[r, col];
               if (f == 0.0) continue;
               for (int c = 0; c < n; c++) { a[r, c] -= f * a[col, c]; inv[r, c] -= f * inv[col, c]; }
            }
         }
         // For a symmetric input the result is stored packed. Writing both halves hits each
         // off-diagonal slot twice, so the lower-half value, written last, is the one kept.
         IMatrix result = Type == MatrixType.Symmetric ? (IMatrix)new SymmetricMatrix(n) : new SquareMatrix(n);
         for (int r = 0; r < n; r++)
            for (int c = 0; c < n; c++)
               result.SetValue(r, c, inv[r, c]);
         return result;
      }

      /// <summary>The symmetric product this * this(transposed).</summary>
      public IMatrix SymTrans()
      {
         // Works for any shape: an n-row matrix gives an n x n symmetric result. Only c >= r is
         // computed, because SetValue fills the mirror.
         SymmetricMatrix result = new SymmetricMatrix(NmrRow);
         for (int r = 0; r < NmrRow; r++)
            for (int c = r; c < NmrRow; c++)
            {
               double sum = 0;
               for (int k = 0; k < NmrCol; k++) sum += GetValue(r, k) * GetValue(c, k);
               result.SetValue(r, c, sum);
            }
         return result;
      }

      /// <summary>
      /// Transforms this matrix by body: body * this * body(transposed), e.g. a covariance into
      /// the axes of a rotation.
      /// </summary>
      public IMatrix TransformBy(IMatrix body)
      {
         // body * this needs body.NmrCol equal to this.NmrRow. temp is then body.NmrRow x
         // this.NmrCol.
         IMatrix temp = body.Times(this);
         int n = body.NmrRow;
         IMatrix result = Type == MatrixType.Symmetric ? (IMatrix)new SymmetricMatrix(n) : Create(n, n);
         for (int r = 0; r < n; r++)
            for (int c = 0; c < n; c++)
            {
               // The symmetric result needs only its upper triangle. Lower cells would rewrite the
               // same slots.
               if (Type == MatrixType.Symmetric && c < r) continue;
               double sum = 0;
               // Multiplies by body transposed by reading body(c, k), without building the
               // transpose.
               for (int k = 0; k < body.NmrCol; k++) sum += temp.GetValue(r, k) * body.GetValue(c, k);
               result.SetValue(r, c, sum);
            }
         return result;
      }
   }

   /// <summary>A general rows x columns matrix.</summary>
   public class RectMatrix : MatrixBase
   {
      private readonly double[,] data;

      public RectMatrix(int rows, int cols) { data = new double[rows, cols]; }

      public override IMatrix CloneData()
      {
         RectMatrix copy = new RectMatrix(NmrRow, NmrCol);
         // Array.Copy on a two-dimensional array copies every element in row-major order, filling
         // the same shape.
         Array.Copy(data, copy.data, data.Length);
         return copy;
      }

      public override MatrixType Type { get { return MatrixType.Rectangular; } }
      public override int NmrRow { get { return data.GetLength(0); } }
      public override int NmrCol { get { return data.GetLength(1); } }
      public override double GetValue(int row, int col) { return data[row, col]; }
      public override IMatrix SetValue(int row, int col, double value) { data[row, col] = value; return this; }
   }

   /// <summary>A square matrix over ISquareData.</summary>
   public class SquareMatrix : MatrixBase, ISquareMatrix
   {
      private readonly ISquareData data;

      public SquareMatrix(int size) { data = new SquareData(size); }
      public SquareMatrix(ISquareData _data) { data = _data; }

      public override IMatrix CloneData()
      {
         // The copy is always backed by a new SquareData, whatever data this matrix wraps, so an
         // IsConst source yields a writable copy.
         SquareMatrix copy = new SquareMatrix(Size);
         for (int r = 0; r < Size; r++)
            for (int c = 0; c < Size; c++)
               copy.SetValue(r, c, GetValue(r, c));
         return copy;
      }

      public override bool IsConst { get { return data.IsConst; } }
      public override MatrixType Type { get { return MatrixType.Square; } }
      public int Size { get { return data.Size; } }
      public override int NmrRow { get { return data.Size; } }
      public override int NmrCol { get { return data.Size; } }
      public override double GetValue(int row, int col) { return data.GetValue(row, col); }
      public override IMatrix SetValue(int row, int col, double value) { data.SetValue(row, col, value); return this; }
   }

   /// <summary>A symmetric matrix over ISymmetricData; setting (r, c) also sets (c, r).</summary>
   public class SymmetricMatrix : MatrixBase, ISymmetricMatrix
   {
      private readonly ISymmetricData data;

      public SymmetricMatrix(int size) { data = new SymmetricData(size); }
      public SymmetricMatrix(ISymmetricData _data) { data = _data; }

      public override IMatrix CloneData()
      {
         // Only the upper triangle needs copying, since each SetValue covers its mirror as well.
         SymmetricMatrix copy = new SymmetricMatrix(Size);
         for (int r = 0; r < Size; r++)
            for (int c = r; c < Size; c++)
               copy.SetValue(r, c, GetValue(r, c));
         return copy;
      }

      public override bool IsConst { get { return data.IsConst; } }
      public override MatrixType Type { get { return MatrixType.Symmetric; } }
      public int Size { get { return data.Size; } }
      public override int NmrRow { get { return data.Size; } }
      public override int NmrCol { get { return data.Size; } }
      public double GetUpperValue(int row, int col) { return data.GetUpperValue(row, col); }
      /// <summary>
      /// Lower-half reads go through the index swap in the packed data and return the mirrored
      /// value.
      /// </summary>
      public override double GetValue(int row, int col) { return data.GetUpperValue(row, col); }
      public override IMatrix SetValue(int row, int col, double value) { data.SetUpperValue(row, col, value); return this; }
   }

   /// <summary>
   /// A matrix value over one of the IMatrix forms (rectangular, square, symmetric). A Matrix
   /// made with no data is the null matrix.
   /// </summary>
   public class Matrix
   {
      /// <summary>
      /// Null when made with no body. IsNull reports this.
      /// </summary>
      private IMatrix matrix;

      public Matrix() { matrix = null; }
      public Matrix(IMatrix body) { matrix = body; }
      public Matrix(ISymmetricData data) { matrix = new SymmetricMatrix(data); }
      public Matrix(ISquareData data) { matrix = new SquareMatrix(data); }
      public Matrix(int rows, int cols) { matrix = new RectMatrix(rows, cols); }

      public static Matrix CreateSymmetric(int size) { return new Matrix(new SymmetricMatrix(size)); }

      public bool IsNull { get { return matrix == null; } }
      public IMatrix Body { get { return matrix; } }
      /// <summary>
      /// A null matrix reports 0 x 0 here, but the indexer and operations below use the body
      /// directly and need IsNull to be false.
      /// </summary>
      public int NmrRow { get { return matrix == null ? 0 : matrix.NmrRow; } }
      public int NmrCol { get { return matrix == null ? 0 : matrix.NmrCol; } }

      public double this[int row, int col]
      {
         get { return matrix.GetValue(row, col); }
         set { matrix.SetValue(row, col, value); }
      }

      public double GetValue(int row, int col) { return matrix.GetValue(row, col); }
      public void SetValue(int row, int col, double value) { matrix.SetValue(row, col, value); }

      public Matrix Transpose() { return new Matrix(matrix.Transpose()); }
      /// <summary>
      /// Both operands need a body; the other's IMatrix is passed straight through.
      /// </summary>
      public Matrix Times(Matrix other) { return new Matrix(matrix.Times(other.matrix)); }
      public Matrix Inverse() { return new Matrix(matrix.Inverse()); }

      /// <summary>body * this * body(transposed).</summary>
      public Matrix TransformBy(Matrix body) { return new Matrix(matrix.TransformBy(body.matrix)); }
   }
}
