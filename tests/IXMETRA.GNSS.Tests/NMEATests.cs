/*
 * Checks NMEA 0183 sentences in both directions: text is decoded into message objects, and message
 * objects are built back into sentences. Decode runs the text through one NMEAParser and collects
 * each message raised by MessageDecoded, in order. GGA, GSV, VTG and HDT sentences come out as
 * typed messages. GSA and ZDA come out as a plain Message, and their own Builder turns its
 * telegram into the typed message. The other tests cover a bad checksum, an empty HDT heading, GSV
 * sets spread over several sentences, and the checksum on sentences built from fields.
 */
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.IO.NMEA;
using Xunit;

namespace IXMETRA.GNSS.Tests
{
   public class NMEATests
   {
      /// <summary>
      /// The handler must be attached before Parse is called, because messages are raised while the
      /// bytes are parsed and none are kept for later. The list keeps the order in which they were
      /// raised.
      /// </summary>
      static List<IMessage> Decode(string text)
      {
         var parser = new NMEAParser();
         var got = new List<IMessage>();
         parser.MessageDecoded += m => got.Add(m);
         parser.Parse(new Bytes(text));
         return got;
      }

      [Fact]
      public void ParserDecodesSentencesIntoMessages()
      {
         var got = Decode(
            "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n" +
            "$GPGSV,1,1,04,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*7A\r\n" +
            "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48\r\n" +
            "$HEHDT,274.07,T*19\r\n" +
            "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39\r\n" +
            "$GPZDA,201530.00,04,07,2002,00,00*60\r\n");
         // Each of the six sentences gives exactly one message.
         Assert.Equal(6, got.Count);

         var gga = Assert.IsType<GGAMessage>(got[0]);
         Assert.Equal("GP", gga.Talker);
         Assert.True(gga.HasPosition);
         // Latitude is ddmm.mmm, so 4807.038 is 48 degrees plus 7.038 minutes, about 48.1173
         // degrees. The longitude 01131.000 is read the same way with three degree digits.
         Assert.Equal(48 + 7.038 / 60, gga.TheLatitude.AsDegree.Value, 9);
         Assert.Equal(11 + 31.0 / 60, gga.TheLongitude.AsDegree.Value, 9);
         // The time 123519 is 12 h 35 min 19 s, which is 45319 seconds since midnight.
         Assert.Equal(12 * 3600 + 35 * 60 + 19, gga.Time.Seconds, 6);
         Assert.Equal(1, gga.Quality);
         Assert.Equal(8, gga.NmrSV);
         Assert.Equal(0.9, gga.DOP, 9);
         Assert.Equal(545.4, gga.TheHeight, 9);
         Assert.Equal(46.9, gga.Geoid, 9);
         // The age-of-correction field is empty (",,"), so HasAge is false rather than zero.
         Assert.False(gga.HasAge);

         var gsv = Assert.IsType<GSVMessage>(got[1]);
         // The sentence says 04 satellites in view and carries four blocks. Index 2 is the third
         // block, 12,07,344,39.
         Assert.Equal(4, gsv.NmrSV);
         Assert.Equal(4, gsv.NmrInView);
         Assert.Equal(ConstellationMode.GPS, gsv.Mode);
         Assert.Equal(12, gsv[2].PRN);
         Assert.Equal(7, gsv[2].Elevation.AsDegree.Value, 9);
         Assert.Equal(344, gsv[2].Azimuth.AsHeading.Value, 9);
         Assert.Equal(39, gsv[2].SNR, 9);

         var vtg = Assert.IsType<VTGMessage>(got[2]);
         Assert.Equal(54.7, vtg.COG, 9);
         Assert.Equal(5.5, vtg.Knots, 9);
         Assert.Equal(10.2, vtg.KMH, 9);

         var hdt = Assert.IsType<HDTMessage>(got[3]);
         Assert.Equal(274.07, hdt.Heading.Value, 9);

         // GSA and ZDA come out as the plain message; their builders read its telegram.
         var gsaTel = Assert.IsType<Message>(got[4]).CreateTelegram();
         var gsa = Assert.IsType<GSAMessage>(new GSAMessage.Builder().Construct(gsaTel));
         Assert.Equal(GSAFixMode.Fix3D, gsa.FixMode);
         // Empty satellite slots are skipped, so 04,05,,09,12,,,24 gives five PRNs. VDOP is the
         // last of the three trailing values.
         Assert.Equal(new[] { 4, 5, 9, 12, 24 }, gsa.SVs);
         Assert.Equal(2.1, gsa.VDOP, 9);

         var zdaTel = Assert.IsType<Message>(got[5]).CreateTelegram();
         var zda = Assert.IsType<ZDAMessage>(new ZDAMessage.Builder().Construct(zdaTel));
         // The time 201530.00 becomes 20:15:30. The day field 04 comes before the month field 07
         // in the sentence, whereas DateTime takes year, month, day.
         Assert.Equal(new System.DateTime(2002, 7, 4, 20, 15, 30), zda.DateTime);
      }

      [Fact]
      public void GSAWithSystemIdKeepsItsSatellitesAndDOPs()
      {
         // NMEA 4.10 adds a system id after the three DOPs.
         var gsaTel = Assert.IsType<Message>(Assert.Single(Decode("$GNGSA,A,3,04,05,09,12,,,,,,,,,2.5,1.3,2.1,1*3C\r\n"))).CreateTelegram();
         // The trailing system id must not shift the fields, so PDOP, HDOP and VDOP still come
         // from the three values before it.
         var gsa = Assert.IsType<GSAMessage>(new GSAMessage.Builder().Construct(gsaTel));
         Assert.Equal(new[] { 4, 5, 9, 12 }, gsa.SVs);
         Assert.Equal(2.5, gsa.PDOP, 9);
         Assert.Equal(1.3, gsa.HDOP, 9);
         Assert.Equal(2.1, gsa.VDOP, 9);
      }

      [Fact]
      public void HDTWithoutHeadingGivesNoHeading()
      {
         // The second sentence has an empty heading field.
         var got = Decode("$HEHDT,274.07,T*19\r\n$HEHDT,,T*01\r\n");
         Assert.Equal(2, got.Count);
         Assert.Equal(274.07, Assert.IsType<HDTMessage>(got[0]).Heading.Value, 9);
         // It still yields a message, since the count is 2, but not an HDTMessage.
         Assert.IsNotType<HDTMessage>(got[1]);
      }

      [Fact]
      public void SentenceWithBadChecksumIsDropped()
      {
         // The GGA is the sentence from the first test but with *46 instead of *47. Only the VTG
         // that follows comes out, so a failed checksum loses just its own sentence.
         var got = Decode(
            "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*46\r\n" +
            "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48\r\n");
         Assert.IsType<VTGMessage>(Assert.Single(got));
      }

      [Fact]
      public void MessagesBuildSentencesWithChecksum()
      {
         var gga = new GGAMessage();
         gga.Talker = "GP";
         gga.Time = new TimeOfDay(12, 35, 19);
         // TimeDP 0, HeightDP 1 and the 3 passed to SetPosition match the "123519", "545.4" and
         // "4807.038" widths in the expected sentence.
         gga.TimeDP = 0;
         gga.SetPosition(new IXMETRA.Coord.Latitude(48, 7.038, 'N'), new IXMETRA.Coord.Longitude(11, 31.0, 'E'), 3);
         gga.Quality = 1;
         gga.NmrSV = 8;
         gga.DOP = 0.9;
         gga.TheHeight = 545.4;
         gga.HeightDP = 1;
         gga.Geoid = 46.9;
         Assert.Equal("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47", gga.CreateTelegram().Sentence);

         var gsa = new GSAMessage();
         gsa.Talker = "GP";
         gsa.SelectionMode = GSASelectionMode.Automatic;
         gsa.FixMode = GSAFixMode.Fix3D;
         foreach (int sv in new[] { 4, 5, 9, 12, 24 }) gsa.AddSV(sv);
         gsa.PDOP = 2.5; gsa.HDOP = 1.3; gsa.VDOP = 2.1;
         // The satellites are packed into the leading slots here, unlike the decoded sentence with
         // gaps. Both sentences still end in *39, because the NMEA checksum is an XOR of the
         // characters and does not depend on their order.
         Assert.Equal("$GPGSA,A,3,04,05,09,12,24,,,,,,,,2.5,1.3,2.1*39", gsa.CreateTelegram().Sentence);
      }

      [Fact]
      public void GSVModeFollowsThePRNs()
      {
         // PRNs 65 and 66 give the GLONASS mode. The second satellite has only its PRN, with empty
         // elevation, azimuth and SNR.
         var got = Decode("$GLGSV,1,1,02,65,30,120,40,66,,,*50\r\n");
         var gsv = Assert.IsType<GSVMessage>(Assert.Single(got));
         Assert.Equal(ConstellationMode.Glo, gsv.Mode);
         Assert.True(gsv[0].HasPosition);
         Assert.False(gsv[1].HasPosition);
         Assert.False(gsv[1].HasSNR);
      }

      [Fact]
      public void GSVSetGoesOutAsOneMessageWhenComplete()
      {
         // A set of three sentences with 10 satellites in view, split 4 + 4 + 2.
         string first = "$GPGSV,3,1,10,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*7D\r\n";
         string last = "$GPGSV,3,3,10,24,08,020,33,30,35,270,40*70\r\n";
         var got = Decode(first + "$GPGSV,3,2,10,15,30,050,42,17,55,120,44,19,12,200,36,22,65,310,47*76\r\n" + last);
         // The three sentences give exactly one GSVMessage, published only once the set is
         // complete.
         var gsv = (GSVMessage)Assert.Single(got, m => m is GSVMessage);
         Assert.Equal(10, gsv.NmrSV);
         Assert.Equal(10, gsv.NmrInView);
         Assert.Equal(3, gsv.NmrMessage);
         // Index 9 is the last satellite, PRN 30 from the third sentence, so the satellites are
         // joined in sentence order.
         Assert.Equal(30, gsv[9].PRN);

         // Without its middle sentence the set gives no GSV message.
         Assert.DoesNotContain(Decode(first + last), m => m is GSVMessage);
      }
   }
}
