using System;
using System.Text;
using Thrift;
using Thrift.Protocol;
using Thrift.Transport;

namespace Lorlerix.API
{
  #if !SILVERLIGHT
  [Serializable]
  #endif
  public class LogRollover : TBase
  {
    private int _checkFrequency;
    private int _maxAge;

    public int CheckFrequency
    {
      get
      {
        return _checkFrequency;
      }
      set
      {
        _checkFrequency = value;
      }
    }

    public int MaxAge
    {
      get
      {
        return _maxAge;
      }
      set
      {
        _maxAge = value;
      }
    }

    public void Read (TProtocol iprot)
    {
      CheckFrequency = iprot.ReadI32();
      MaxAge = iprot.ReadI32();
    }

    public void Write(TProtocol oprot) {
      oprot.WriteI32(CheckFrequency);
      oprot.WriteI32(MaxAge);
    }

    public override string ToString() {
      StringBuilder __sb = new StringBuilder("LogRollover(");
      __sb.Append("CheckFrequency: ");
      __sb.Append(CheckFrequency);
      __sb.Append(",MaxAge: ");
      __sb.Append(MaxAge);
      __sb.Append(")");
      return __sb.ToString();
    }

  }
}
