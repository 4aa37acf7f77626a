/*
 * Runs a reader callback over a telegram's payload and swallows any exception, so a malformed
 * telegram is dropped; values the callback set before failing stay set.
 */
using System;

using Lorlerix.API.CorrectionDevice;
using IXMETRA.IO;

namespace Lorlerix.API.CorrectionDevice
{
	public static class Utils
	{
        public delegate void ReaderDelegate(OrderedBinaryReader reader);

        public static void ReadTelegram(Telegram telegram, ReaderDelegate readerMethod)
        {
            try
            {
                readerMethod(telegram.Reader);
            }
            catch (Exception)
            {
                return;	//discard inconsistent telegram
            }
        }
    }
}
