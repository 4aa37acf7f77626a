/*
 * Passes on only objects that are an RTCM MessageType to the overridable OnRTCMMessage hook and
 * drops everything else.
 */
using IXMETRA.IO.RTCM;

namespace Lorlerix.API
{
	public class RTCMDataView : LorlerixView
	{
		public RTCMDataView(int threadID, string title) : base(threadID, title)
		{

		}

        #region -- IPositionDataSink implementations --

        public override void OnInfo(object info)
        {
            MessageType rtcm = info as MessageType;
            // A failed as cast gives null instead of throwing, so non-RTCM input and null both
            // stop here.
            if(rtcm != null)
            {
                OnRTCMMessage(rtcm);
            }
        }


        public virtual void OnRTCMMessage(MessageType rtcm)
        {
            // An RTCM message has been received
        }

        #endregion
	}
}
