/*
 * Declares general-purpose contracts: actions, read-only indexed sequences, colours with derived
 * pens and brushes, flattening to bytes and binary streams, XML content reading and writing,
 * default-able copyable classes, summary statistics and a time source. The ITextIO contract in the
 * Forms namespace converts values of one type to text, and optionally to double or decimal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXMETRA
{
    public interface IAction
    {
        void Perform();
        void Invoke();
        EventHandler Handler { get; }
    }

    // Array-like
    public interface IArray<T> : System.Collections.Generic.IEnumerable<T>
    {
        /// <summary>
        /// Count and the indexer add random access on top of IEnumerable.
        /// </summary>
        int Count { get; }
        T this[int index] { get; }
    }


    public interface IColour
    {
        bool IsTheSameAs(IColour colour);

        int Ident { get; }
        string Name { get; }
        System.Drawing.Color TheColour { get; }
        System.Drawing.Pen Pen { get; }
        System.Drawing.Pen DottedPen { get; }
        System.Drawing.Brush Brush { get; }
        IColour Inverse { get; }
        IColour StandOut { get; }
        /// <summary>
        /// Reached through an indexer keyed by thickness rather than a single pen.
        /// </summary>
        IPenList ThickPen { get; }
    }

    public interface IConfigurableFactory<T, Config>
    {
        T Create(Config config);
    }

    /// <summary>
    /// Extends the WPF IValueConverter, so implementations also provide Convert and ConvertBack.
    /// </summary>
    public interface IDoubleToStringValueConverter :
        System.Windows.Data.IValueConverter
    {
        int NmrDP { get; }  
    }

    public interface IEditable
    {
        string Format(string format);
        object Parse(string format, string text);
    }

    public interface IFlattenable
    {
        int BytesRequired { get; }
        /// <summary>
        /// Decode and ReadFrom return a bool success flag, while Encode and WriteTo return no
        /// status.
        /// </summary>
        bool Decode(IO.Bytes bytes);
        IO.Bytes Encode();
        bool ReadFrom(System.IO.BinaryReader reader);
        void WriteTo(System.IO.BinaryWriter writer);
    }

    public interface IFlattener<Item>: IFlattenerBase
    {
        int ItemSize(Item item);
        /// <summary>
        /// The item is passed by ref, so the reader can fill or replace the caller's instance; the
        /// bool reports success.
        /// </summary>
        bool ReadItem(System.IO.BinaryReader reader, ref Item item);
        void WriteItem(System.IO.BinaryWriter writer, Item item);
    }

    public interface IPenList
    {
        System.Drawing.Pen this[int thickness] { get; }
    }

    public interface IQuickXML
    {
        /// <summary>Read contents from parent</summary>
        bool ReadContentFrom(System.Xml.Linq.XElement parent, bool throwIfFails);

        /// <summary>Write contents to parent</summary>
        void WriteContentTo(System.Xml.Linq.XElement parent);
    }

    /// <summary>
    /// Delegate forms with the same signatures as IQuickXML's ReadContentFrom and WriteContentTo.
    /// </summary>
    public delegate bool QuickXMLReader(System.Xml.Linq.XElement parent, bool throwIfFails);
    public delegate void QuickXMLWriter(System.Xml.Linq.XElement element);

    /// <summary>
    /// Clone returning T hides ICloneable's object-returning Clone, so an implementing class needs
    /// a separate explicit ICloneable.Clone.
    /// </summary>
    public interface IRegularClass<T>: ICloneable
    {
        T CreateDefault();
        T Clone();
        void SetToDefault();
        void Copy(T t);
    }

    public interface IStats
    {
        int Count { get; }
        double Mean { get; }
        double SD { get; }
        double Variance { get; }
        double Max { get; }
        double Min { get; }
    }

    public interface ITimeSource
    {
        /// <summary>
        /// AgeMS is a millisecond age; the two conversion methods translate between such ages and
        /// DateTime values.
        /// </summary>
        double AgeMS { get; }
        DateTime Now { get; }
        DateTime ConvertToDateTime(double ageMS);
        double ConvertToMS(DateTime when);
        event EventHandler CalcInfo;
    }
}
namespace IXMETRA.Forms
{
    /// <summary>
    /// Converts values of BaseType to and from text; the two Has flags say whether the double and
    /// decimal conversions apply.
    /// </summary>
    public interface ITextIO
    {
        Type BaseType { get; }
        string FormatObject(object obj);
        object ParseObject(string text);

        bool HasDoubleRepesentation { get; }
        double ToDouble(object obj);
        object FromDouble(double d);

        bool HasDecimalRepesentation { get; }
        decimal ToDecimal(object obj);
        object FromDecimal(decimal dec);
    }
}
