using System;
using System.Windows.Forms;

namespace IXMETRA
{
   /// <summary>
   /// A control binding that shows and reads IEditable values (Degree, Heading, Date...) through
   /// their own Format and Parse with the given format string. Other values use the format
   /// string as an ordinary binding format.
   /// </summary>
   public class EditableBinding : Binding
   {
      private readonly string format;

      public EditableBinding(string propertyName, object dataSource, string dataMember, string _format)
         : base(propertyName, dataSource, dataMember, true)
      {
         format = _format;
         if (!string.IsNullOrEmpty(format)) FormatString = format;
         Format += OnFormat;
         Parse += OnParse;
      }

      void OnFormat(object sender, ConvertEventArgs e)
      {
         IEditable editable = e.Value as IEditable;
         if (editable != null && e.DesiredType == typeof(string))
         {
            e.Value = editable.Format(format);
         }
      }

      /// <summary>Text that the value type cannot parse is refused, so the old value stays.</summary>
      void OnParse(object sender, ConvertEventArgs e)
      {
         string text = e.Value as string;
         Type type = e.DesiredType;
         if (text == null || type == null || !typeof(IEditable).IsAssignableFrom(type)) return;
         IEditable editable = Activator.CreateInstance(type) as IEditable;
         object parsed = editable.Parse(format, text);
         if (parsed == null)
         {
            throw new FormatException("Cannot read '" + text + "' as " + type.Name);
         }
         e.Value = parsed;
      }
   }
}
