/*
 * Declares vector and matrix contracts plus a separate storage layer. Matrix kinds form a chain:
 * square extends general, symmetric extends square, and diagonal extends symmetric. Each data
 * interface mirrors a shape and carries its own IsConst flag. Most matrix operations return
 * IMatrix, so results can be chained.
 */
using System;

namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// Null is listed with the shapes as a MatrixType value.
    /// </summary>
    public enum MatrixType {Null, Rectangular, Square, Symmetric, Diagonal}
    public interface IVector
    {
        IVector Clone();
        IVector Minus(); // Unary minus

        int Size { get; }
        double this[int i] { get; set;}
        
        /// <summary>
        /// Returns IVector rather than void, so calls can be chained.
        /// </summary>
        IVector IncreaseBy(IVector toAdd);
    }

    public interface IMatrix
    {
        IMatrix CloneData();    // don't want 'full' clone
        
        // Const, Type, Squareness, Dimensions (rows & columns)        
        bool IsConst { get; }
        MatrixType Type { get; }
        bool IsSquare { get; }
        int NmrRow { get; }
        int NmrCol { get; }

        double GetValue(int row, int col);
        void SetAllTo(double value);
        /// <summary>
        /// Returns IMatrix, so calls can be chained, and an implementation may return a different
        /// matrix from the one called.
        /// </summary>
        IMatrix SetValue(int row, int col, double value);
        IMatrix SetSymValue(int row, int col, double value);   

        IMatrix Minus(); // Unary minus

        IMatrix Transpose();

        IMatrix IncreaseBy(IMatrix toAdd);
        IMatrix Times(IMatrix toTimesBy);

        IMatrix Inverse(); // Inverse of 'square' or 'symmetric' matrix

        IMatrix SymTrans();        // square symmetric matrix
        IMatrix TransformBy(IMatrix body);
    }
    /// <summary>
    /// Size stands in for equal row and column counts.
    /// </summary>
    public interface ISquareMatrix : IMatrix
    {
        int Size { get; }
    }
    public interface ISymmetricMatrix : ISquareMatrix
    {
        double GetUpperValue(int row, int col);
    }
    /// <summary>
    /// Adds single-index diagonal access on top of the symmetric and square members.
    /// </summary>
    public interface IDiagonalMatrix : ISymmetricMatrix
    {
        double GetDiagValue(int i);
        void SetDiagValue(int i, double value);
    }
    public interface IVectorData
    {
        bool IsConst {get;}
        int Size { get; }
        double GetValue(int i);
        void SetValue(int i, double value);
    }
    public interface IRectData
    {
        bool IsConst {get;}
        int NmrRow { get; }
        int NmrCol { get; }
        double GetValue(int row, int col);
        void SetValue(int row, int col, double value);        
    }
    /// <summary>
    /// Square storage is indexed by row and column but sized by one Size.
    /// </summary>
    public interface ISquareData
    {
        bool IsConst {get;}
        int Size { get; }
        double GetValue(int row, int col);
        void SetValue(int row, int col, double value);
    }
    /// <summary>
    /// Symmetric storage exposes only upper-value accessors, with no full row and column getter.
    /// </summary>
    public interface ISymmetricData
    {
        bool IsConst {get;}
        int Size { get; }
        double GetUpperValue(int row, int col);
        void SetUpperValue(int row, int col, double value);
    }
    /// <summary>
    /// Diagonal storage is addressed by one index, so it holds only Size values.
    /// </summary>
    public interface IDiagonalData
    {
        bool IsConst {get;}
        int Size { get; }
        double GetDiagValue(int i);
        void SetDiagValue(int i, double value);
    }
}
