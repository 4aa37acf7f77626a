/*
 * Holds a measured number with its standard deviation, where any negative SD is stored as -1 to
 * mean the SD is unknown. The constructors, Set and the factory methods all apply that rule, and
 * the arithmetic carries it along. Sums combine two known SDs with Number.Pythag but give -1 if
 * either SD is unknown, and scaling multiplies the SD by the absolute factor. Values flatten to 12
 * bytes: a double value followed by the SD as a float.
 */
using System;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA
{
	public struct QValue : IRegularClass<QValue>,ICloneable,IFlattenable
	{
		static QValue defValue=new QValue(0.0);
		double value;
		double sd;
		public static QValue Default { get { return defValue; } }

		public static QValue CreatePerfect(double value) { return new QValue(value,0.0); }
		public static QValue CreateValueOnly(double value) { return new QValue(value,-1.0); }
		public static QValue FromSD(double value,double sd) { return new QValue(value,sd); }
		public static QValue FromVariance(double value,double var) { return new QValue(value,var>=0.0?Number.Root(var):-1.0); }

		public QValue(double _value) { value=_value; sd=-1.0; }
		public QValue(double _value,double _sd) { value=_value; sd=_sd<0.0?-1.0:_sd; }
		public QValue(QValue q) { value=q.value; sd=q.sd<0.0?-1.0:q.sd; }

		public void Copy(QValue q) { value=q.value; sd=q.sd; }
		public QValue Clone() { return new QValue(this); }
		object ICloneable.Clone() { return Clone(); }

		public void SetToDefault() { Reset(); }
		/// <summary>
		/// default(QValue) has value 0 and SD 0, so it counts as valid, unlike Default, whose SD is
		/// -1.
		/// </summary>
		public QValue CreateDefault() { return default(QValue); } // cannot use 'Default', because that could be changed.

		public int BytesRequired { get { return 12; } }
		public bool Decode(Bytes bytes)
		{
			Stream stream=new BytesReader(bytes);
			OrderedBinaryReader reader=new OrderedBinaryReader(stream,ByteOrder.PC);
			return ReadFrom(reader);
		}
		public Bytes Encode()
		{
			Bytes bytes=new Bytes();
			bytes.Capacity=BytesRequired;
			Stream stream=new BytesWriter(bytes);
			OrderedBinaryWriter writer=new OrderedBinaryWriter(stream,ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				double _value=reader.ReadDouble();
				// The SD comes back as a float, so it keeps only single precision. If either read
				// throws, false is returned and the fields stay unchanged.
				double _sd=reader.ReadSingle();
				Set(_value,_sd);
			}
			catch (Exception) { return false; }
			return true;
		}
		public void WriteTo(BinaryWriter writer)
		{
			writer.Write(value);
			writer.Write((float )(sd   ));
		}

		public static QValue operator-(QValue value) { return new QValue(-value.value,value.sd); }
		public static QValue operator+(QValue one,QValue two)
		{
			return new QValue(one.Value+two.Value,AddSDs(one.SD,two.SD));
		}
		public static QValue operator-(QValue one,QValue two)
		{
			return new QValue(one.Value-two.Value,AddSDs(one.SD,two.SD));
		}
		public static QValue operator*(QValue q,double factor)
		{
			// An unknown SD stays unknown: for an SD of -1 and a factor of 2, the product -2 is
			// turned back into -1 by the constructor.
			return new QValue(q.value*factor,q.sd*PosFactor(factor));
		}
		public static QValue operator/(QValue q,double factor)
		{
			return new QValue(q.value/factor,q.sd/PosFactor(factor));
		}
		public static QValue operator*(double factor,QValue q)
		{
			return new QValue(q.value*factor,q.sd*PosFactor(factor));
		}
		static double PosFactor(double f) { return f<0.0?-f:f; }
		static double AddSDs(double sd1,double sd2)
		{
			if (sd1<0.0 || sd2<0.0) return -1.0;
			return Number.Pythag(sd1,sd2);
		}

		public bool IsValid { get { return sd>=0.0; } }
		public void Reset() { value=0.0; sd=-1.0; }
		void ResetSD() { sd=-1.0; }
		public void Set(double _value,double _sd) { value=_value; sd=_sd<0.0?-1.0:_sd; }
		public void Negate() { value=-value; }
		public void Add(QValue q)
		{
			value+=q.value;
			sd=AddSDs(sd,q.sd);
		}
		public void Times(double factor) { Set(value*factor,sd*PosFactor(factor)); }

		public double Value { get { return value; } }
		/// <summary>
		/// Squares the stored SD as it is, so an unknown SD gives 1; IsValid tells the two cases
		/// apart.
		/// </summary>
		public double Variance { get { return sd*sd; } }
		public double SD { get { return sd; } }
	}
}
