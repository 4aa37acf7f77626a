/*
 * Filters objects passed to OnInfo down to those implementing IPositionInputData and forwards them
 * to OnPositionData, which does nothing unless a derived view overrides it.
 */
using IXMETRA.GNSS;

namespace Lorlerix.API
{
    public class PositionDataView : LorlerixView
    {
        public PositionDataView(int threadID, string title) : base(threadID, title)
        {
        }

        #region -- IPositionDataSink implementations --
        public override void OnInfo(object info)
        {
            IPositionInputData posnData = info as IPositionInputData;
            if(posnData != null)
            {
                // Send the position data to the handler
                OnPositionData(posnData);
            }
        }

        /// <summary>
        /// The base body is empty, so position data reaching a view that does not override this is
        /// discarded.
        /// </summary>
        public virtual void OnPositionData(IPositionInputData posnData)
        {
        }       
        #endregion
    }    
}
