// Makes asterx-sbas.bin and asterx-gps.bin: the position telegrams (4.4.1, one PositionSet) an AsteRx service
// sends on 6789, with the current position fixed by SBAS or stand-alone. Built with the project's own classes:
//   B=../../../016_VDPAux/bin/Debug/net48
//   mcs make_asterx.cs -r:$B/IXMETRA.dll -r:$B/IXMETRA.Coord.dll -r:$B/Lorlerix.API.dll -out:/tmp/make_asterx.exe
//   MONO_PATH=$B mono /tmp/make_asterx.exe
using System;
using System.IO;
using IXMETRA.IO;
using Lorlerix.API;

static class MakeAsteRx
{
	static void Main()
	{
		Write("asterx-sbas.bin", PositionMode.SBAS);
		Write("asterx-gps.bin", PositionMode.StandAlone);
	}

	static void Write(string path, PositionMode mode)
	{
		PositionSet set = new PositionSet();
		Position pos = set.AddPosition();
		pos.Ident = 1;
		pos.UTCTime = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
		pos.FixInfo.Mode = mode;
		pos.FixInfo.IsCurrent = true;
		pos.FixInfo.NmrSV = 9;
		Telegram telegram = new Telegram(4, 4, 1);
		telegram.Add(set.Encode());
		File.WriteAllBytes(path, telegram.Encode().GetData());
	}
}
