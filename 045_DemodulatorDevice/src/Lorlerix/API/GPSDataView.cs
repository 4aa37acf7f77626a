/*
 * Narrows the untyped objects passed to OnInfo down to GPSInfo and hands each one to an
 * overridable hook, so derived views deal only with GPS messages.
 */
namespace Lorlerix.API
{
    public class GPSDataView : LorlerixView
    {
        public GPSDataView(int threadID, string title) : base(threadID, title)
        {
        }

        #region -- IPositionDataSink implementations --
        public override void OnInfo(object info)
        {
            GPSInfo gps = info as GPSInfo;
            // The as cast yields null for null input or any other type, so those are silently
            // dropped.
            if (gps != null)
            {
                OnGPSMessage(gps);
            }
        }


        public virtual void OnGPSMessage(GPSInfo gps)
        {
            // A complete GPS message has been received
        }

        #endregion
    }
}
