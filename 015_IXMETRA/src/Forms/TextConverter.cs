/*
 * Adapts an ITextIO to Windows Forms bindings. Format converts the bound value to text or a number
 * for the control, and Parse converts the control's value back. A static registry maps each
 * ITextIO's base type to a converter and is preloaded with degree and heading IOs.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace IXMETRA.Forms
{
	public class TextConverter
	{
		public static Dictionary<Type,TextConverter> Converters;
		private ITextIO textIO;

		public TextConverter (ITextIO _textIO)
		{
			textIO=_textIO;
		}

		public void AddTo(System.Windows.Forms.Binding binding)
		{
			binding.Format+= new System.Windows.Forms.ConvertEventHandler(this.FromObject);
			binding.Parse+=new System.Windows.Forms.ConvertEventHandler(this.ToObject);
		}

		public void RemoveFrom(System.Windows.Forms.Binding binding)
		{
			// Removing with new delegate instances works because delegates compare equal by target
			// and method.
			binding.Format-= new System.Windows.Forms.ConvertEventHandler(this.FromObject);
			binding.Parse-=new System.Windows.Forms.ConvertEventHandler(this.ToObject);
		}

		public ITextIO TextIO
		{
			get
			{
				return textIO;
			}
		}

		private void FromObject(object sender,ConvertEventArgs cevent)
		{
			// Values for other desired types pass through unchanged, as do numbers when the IO
			// lacks that representation.
			if(cevent.DesiredType==typeof(string))
			{
				cevent.Value=textIO.FormatObject(cevent.Value);
			}
			else
			{
				if(cevent.DesiredType==typeof(double))
				{
					if(textIO.HasDoubleRepesentation)
					{
						cevent.Value=textIO.ToDouble(cevent.Value);
					}
				}
				else
				{
					if(cevent.DesiredType==typeof(decimal))
					{
						if(textIO.HasDecimalRepesentation)
						{
							cevent.Value=textIO.ToDecimal(cevent.Value);
						}
					}

				}
			}
		}

		private void ToObject(object sender,ConvertEventArgs cevent)
		{
			// Only values headed for the IO's own base type are converted.
			if(cevent.DesiredType!=textIO.BaseType)
			{
				return;
			}
			object ret=null;
			if(cevent.Value.GetType()==typeof(double))
			{
				if(textIO.HasDoubleRepesentation)
				{
					ret=textIO.FromDouble((double)cevent.Value);
				}
			}
			else
			{
				if(cevent.Value.GetType()==typeof(decimal))
				{
					if(textIO.HasDecimalRepesentation)
					{
						ret=textIO.FromDecimal((decimal)cevent.Value);
					}

				}
			}

			// When no numeric path gives a result, the value's text is parsed. If that also gives
			// null, the original value stays.
			if(ret==null)
			{
				string str=cevent.Value.ToString();
				ret=textIO.ParseObject(str);
			}

			if(ret!=null)
			{
				cevent.Value=ret;
			}
		}


		static TextConverter()
		{
			AddIO(new DegreeIO());
			AddIO(new HeadingIO());
		}

		public static void AddIO(ITextIO io)
		{
			if(Converters==null)
			{
				Converters=new Dictionary<Type, TextConverter>();
			}

			// Dictionary.Add throws on a second IO with the same base type.
			Converters.Add(io.BaseType,new TextConverter(io));
		}

		public static ITextIO FindIO(Type type)
		{
			TextConverter converter;
			if(!Converters.TryGetValue(type,out converter))
			{
				return null;
			}

			return converter.TextIO;
		}

		public static TextConverter FindConverter(Type type)
		{
			TextConverter converter;
			if(!Converters.TryGetValue(type,out converter))
			{
				return null;
			}

			return converter;
		}


		
	}
}
