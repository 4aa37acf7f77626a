using System;
using System.Collections.Generic;
using System.Globalization;

namespace IXMETRA.IO.NMEA
{
   /// <summary>
   /// GSV: the satellites in view of a whole set of GSV sentences, each satellite giving PRN,
   /// elevation, azimuth and SNR. Mode follows the PRNs held, as in GSAMessage.AddSV.
   /// </summary>
   public class GSVMessage : IMessage
   {
      public static string Name = "GSV";

      /// <summary>
      /// One satellite of the set. Elevation and azimuth are present together or not at all.
      /// </summary>
      public class SV
      {
         int prn;
         bool hasPosition;
         SAngle elevation;
         SAngle azimuth;
         bool hasSNR;
         double snr;

         public SV(int _prn)
         {
            prn = _prn;
            elevation = SAngle.Zero;
            azimuth = SAngle.Zero;
         }

         public SV(int _prn, double elevDeg, double aziDeg)
            : this(_prn)
         {
            SetPosition(elevDeg, aziDeg);
         }

         public SV(SV sv)
         {
            prn = sv.prn;
            hasPosition = sv.hasPosition;
            elevation = sv.elevation;
            azimuth = sv.azimuth;
            hasSNR = sv.hasSNR;
            snr = sv.snr;
         }

         public int PRN { get { return prn; } }

         public bool HasPosition { get { return hasPosition; } }
         public SAngle Elevation { get { return elevation; } }
         public SAngle Azimuth { get { return azimuth; } }

         public void SetPosition(double elevDeg, double aziDeg)
         {
            elevation = SAngle.FromDegrees(elevDeg);
            azimuth = SAngle.FromDegrees(aziDeg);
            hasPosition = true;
         }

         /// <summary>
         /// Carrier to noise density, dB-Hz.
         /// </summary>
         public bool HasSNR { get { return hasSNR; } }
         public double SNR { get { return snr; } set { snr = value; hasSNR = true; } }

         public bool IsGPS { get { return (prn > 0) && (prn < 33); } }
         public bool IsGlonass { get { return (prn > 63) && (prn < 88); } }

         public override string ToString()
         {
            return string.Format(CultureInfo.InvariantCulture, "{0:00} {1:f0} {2:f0} {3}", prn,
               elevation.AsDegree.Value, azimuth.AsDegree.Value, hasSNR ? snr.ToString(CultureInfo.InvariantCulture) : "-");
         }
      }

      string talker;
      int nmrMessage;
      int messageNumber;
      int nmrInView;
      List<SV> svs;
      ConstellationMode mode;

      public GSVMessage()
      {
         svs = new List<SV>();
         Reset();
      }

      public GSVMessage(GSVMessage message)
      {
         svs = new List<SV>();
         Copy(message);
      }

      public GSVMessage Clone()
      {
         return new GSVMessage(this);
      }

      public void Reset()
      {
         talker = string.Empty;
         nmrMessage = 1;
         messageNumber = 1;
         nmrInView = 0;
         svs.Clear();
         mode = ConstellationMode.Empty;
      }

      public void Copy(GSVMessage gsv)
      {
         talker = gsv.talker;
         nmrMessage = gsv.nmrMessage;
         messageNumber = gsv.messageNumber;
         nmrInView = gsv.nmrInView;
         svs.Clear();
         foreach (SV sv in gsv.svs)
            svs.Add(new SV(sv));
         mode = gsv.mode;
      }

      public virtual string Talker
      {
         get { return talker; }
         set { talker = value; }
      }

      public virtual string Type
      {
         get { return Name; }
      }

      /// <summary>
      /// Number of GSV sentences in the full set.
      /// </summary>
      public int NmrMessage { get { return nmrMessage; } set { nmrMessage = value; } }

      /// <summary>
      /// This sentence's 1-based number within the set; a parsed set holds its last one.
      /// </summary>
      public int MessageNumber { get { return messageNumber; } set { messageNumber = value; } }

      /// <summary>
      /// Total satellites in view over the whole set.
      /// </summary>
      public int NmrInView { get { return nmrInView; } set { nmrInView = value; } }

      /// <summary>
      /// Satellites held in this message.
      /// </summary>
      public int NmrSV { get { return svs.Count; } }

      public SV this[int index] { get { return svs[index]; } }

      public ConstellationMode Mode { get { return mode; } }

      public void AddSV(SV sv)
      {
         svs.Add(sv);
         if (sv.IsGlonass)
         {
            if (mode == ConstellationMode.Empty)
               mode = ConstellationMode.Glo;
            else if (mode == ConstellationMode.GPS)
               mode = ConstellationMode.GPSGlo;
         }
         else if (sv.IsGPS)
         {
            if (mode == ConstellationMode.Empty)
               mode = ConstellationMode.GPS;
            else if (mode == ConstellationMode.Glo)
               mode = ConstellationMode.GPSGlo;
         }
      }

      public virtual Telegram CreateTelegram()
      {
         var telegram = new Telegram(Type, Talker, string.Empty);
         telegram.AddItem(nmrMessage.ToString(CultureInfo.InvariantCulture));
         telegram.AddItem(messageNumber.ToString(CultureInfo.InvariantCulture));
         telegram.AddItem(string.Format("{0:00}", nmrInView));
         foreach (SV sv in svs)
         {
            telegram.AddItem(string.Format("{0:00}", sv.PRN));
            if (sv.HasPosition)
            {
               telegram.AddItem(string.Format("{0:00}", (int)Math.Round(sv.Elevation.AsDegree.Value)));
               telegram.AddItem(string.Format("{0:000}", (int)Math.Round(sv.Azimuth.AsHeading.Value)));
            }
            else
            {
               telegram.AddEmptyItem();
               telegram.AddEmptyItem();
            }
            if (sv.HasSNR)
               telegram.AddItem(string.Format("{0:00}", (int)Math.Round(sv.SNR)));
            else
               telegram.AddEmptyItem();
         }
         return telegram;
      }

      public class Builder : IMessageBuilder
      {
         GSVMessage set;

         public Builder()
         {
         }

         public virtual bool Accepts(string type)
         {
            return 0 == string.Compare(type, GSVMessage.Name, true);
         }

         /// <summary>
         /// Needs the three counts, then takes each group of four items (PRN, elevation, azimuth,
         /// SNR) whose PRN is present. A trailing signal id (NMEA 4.1) is ignored. The sentences of
         /// a set (same talker, numbered 1 to NmrMessage in order) are joined and go out as one
         /// message with the last; until then null. A sentence out of order or from another set
         /// drops the partial set.
         /// </summary>
         public virtual IMessage Construct(Telegram telegram)
         {
            if (telegram.NmrItem < 3)
               return null;
            if (!telegram.OKForInteger(0) || !telegram.OKForInteger(1) || !telegram.OKForInteger(2))
               return null;

            GSVMessage gsv = new GSVMessage();
            gsv.Talker = telegram.Talker;
            gsv.NmrMessage = telegram.GetInteger(0);
            gsv.MessageNumber = telegram.GetInteger(1);
            gsv.NmrInView = telegram.GetInteger(2);

            for (int i = 3; i + 2 < telegram.NmrItem; i += 4)
            {
               if (telegram.IsEmpty(i))
                  continue;
               if (!telegram.OKForInteger(i))
                  return null;
               SV sv = new SV(telegram.GetInteger(i));
               if (telegram.OKForNumber(i + 1) && telegram.OKForNumber(i + 2))
                  sv.SetPosition(telegram.GetNumber(i + 1), telegram.GetNumber(i + 2));
               if (telegram.OKForNumber(i + 3))
                  sv.SNR = telegram.GetNumber(i + 3);
               gsv.AddSV(sv);
            }
            if (gsv.MessageNumber > 1)
            {
               if (set == null || set.Talker != gsv.Talker || set.NmrMessage != gsv.NmrMessage
                  || set.MessageNumber + 1 != gsv.MessageNumber)
               {
                  set = null;
                  return null;
               }
               foreach (SV sv in gsv.svs)
                  set.AddSV(sv);
               set.MessageNumber = gsv.MessageNumber;
               gsv = set;
            }
            set = gsv.MessageNumber < gsv.NmrMessage ? gsv : null;
            return set == null ? gsv : null;
         }
      }
   }
}
