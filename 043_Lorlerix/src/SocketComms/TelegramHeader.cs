using System;
using System.Text;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;

namespace Lorlerix.SocketComms
{
  #if !SILVERLIGHT
  [Serializable]
  #endif
  public class TelegramHeader : TBase
  {
    private sbyte _firstChar = (sbyte)'@';
    private sbyte _secondChar = (sbyte)-'W';
    private sbyte _headerOne;
    private sbyte _headerTwo;
    private sbyte _headerThree;
    private short _bodyLength;
    private int _crc;

    // Standard constructor for everyone else
    public TelegramHeader()
    {
      _firstChar = (sbyte)'@';
      _secondChar = (sbyte)-'W';
    }

    public sbyte FirstChar
    {
      get
      {
        return _firstChar;
      }
      set
      {
        _firstChar = value;
      }
    }


    public sbyte SecondChar
    {
      get
      {
        return _secondChar;
      }
      set
      {
        _secondChar = value;
      }
    }


    public sbyte HeaderOne
    {
      get
      {
        return _headerOne;
      }
      set
      {
        _headerOne = value;
      }
    }

    public sbyte HeaderTwo
    {
      get
      {
        return _headerTwo;
      }
      set
      {
        _headerTwo = value;
      }
    }

    public sbyte HeaderThree
    {
      get
      {
        return _headerThree;
      }
      set
      {
        _headerThree = value;
      }
    }

    public short BodyLength
    {
      get
      {
        return _bodyLength;
      }
      set
      {
        _bodyLength = value;
      }
    }

    public int Crc
    {
      get
      {
        return _crc;
      }
      set
      {
        _crc = value;
      }
    }

    public void Read (TProtocol iprot)
    {
      FirstChar = iprot.ReadByte();
      SecondChar = iprot.ReadByte();
      HeaderOne = iprot.ReadByte();
      HeaderTwo = iprot.ReadByte();
      HeaderThree = iprot.ReadByte();
      BodyLength = iprot.ReadI16();
      Crc = iprot.ReadI32();
    }

    public void Write(TProtocol oprot) {
      oprot.WriteByte(FirstChar);
      oprot.WriteByte(SecondChar);
      oprot.WriteByte(HeaderOne);
      oprot.WriteByte(HeaderTwo);
      oprot.WriteByte(HeaderThree);
      oprot.WriteI16(BodyLength);
      oprot.WriteI32(Crc);
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("TelegramHeader(");
      __sb.Append("FirstChar: ");
      __sb.Append(FirstChar);
      __sb.Append(",SecondChar: ");
      __sb.Append(SecondChar);
      __sb.Append(",HeaderOne: ");
      __sb.Append(HeaderOne);
      __sb.Append(",HeaderTwo: ");
      __sb.Append(HeaderTwo);
      __sb.Append(",HeaderThree: ");
      __sb.Append(HeaderThree);
      __sb.Append(",BodyLength: ");
      __sb.Append(BodyLength);
      __sb.Append(",Crc: ");
      __sb.Append(Crc);
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
