using System;

namespace IXMETRA.IO.RTCM
{
   /// <summary>
   /// RTCM type 59 (proprietary): the subscription message of the correction service, carrying
   /// the user code in the first 16 data bits.
   /// </summary>
   public class Type59
   {
      public static int Type = 59;

      int usercode;
      int stationID;
      bool isValid;

      public Type59()
      {
         Reset();
      }

      public void Reset()
      {
         usercode = 0;
         stationID = 0;
         isValid = false;
      }

      /// <summary>
      /// False, and reset, for a message of another type or one too short.
      /// </summary>
      public bool SetFrom(Message message)
      {
         Reset();
         if (message == null || message.GetType() != Type || message.NmrWord < 1)
            return false;
         int word = 1, bit = 1;
         usercode = message.GetUIntAndIncrement(ref word, ref bit, 16);
         stationID = message.Header.StationID;
         isValid = true;
         return true;
      }

      public bool IsValid { get { return isValid; } }
      public int Usercode { get { return usercode; } }
      public int StationID { get { return stationID; } }
   }
}
