using System;
using System.Windows;
using Dravonix.Work;
using IXMETRA;
using IXMETRA.Coord;

namespace Dravonix.Model
{
    /// <summary>
    /// Calculates information for the Bubble Trail feature.
    /// </summary>
    public static class BubbleTrailCalc
    {
        /// <summary>
        /// Shared across all callers. The same list instance is cleared and refilled, so callers
        /// always see the current trail.
        /// </summary>
        static IXMETRA.ArrayList<BubbleBase> bubbles;
        static DateTime lastBubbleNowTime;


        /// <summary>
        /// Gets list of bubbles and the current position.
        /// </summary>
        /// <param name="worker">Worker</param>
        /// <param name="current">Current position, or null if not known</param>
        /// <returns>List of bubbles</returns>
        public static IArray<BubbleBase> GetBubbleTrail( IWorker worker, out Grid current )
        {
            current = null;
            if ( bubbles == null )
                bubbles = new ArrayList<BubbleBase>();

            // The interval must be non-zero, because rounding divides by its ticks.
            var interval = TimeSpan.FromSeconds( worker.UserConfig.BubbleTrailInterval );
            var count = worker.UserConfig.BubbleTrailLength;

            DateTime timeNow = TimeManager.UTCNow;
            var now = RoundDateTimeToInterval( timeNow, interval );

            // Capture the current position, in case it's obscured by a bubble trail.
            current = worker.PositionBuffer.GetPosition( now, timeNow );
            if ( lastBubbleNowTime == now )
            {
                // Nothing changed.
                return bubbles;
            }
            else
            {
                // Update
                lastBubbleNowTime = now;

                bubbles.Clear();
            }

            var heading = worker.Heading.Value;

            // No Now position, don't update bubble trail it'll be stale.
            IPositionBufferItem item = worker.PositionBuffer.GetPosition( now );
            // The list was already cleared above, so a missing position at the rounded time gives
            // an empty trail.
            if ( item == null ) return bubbles;

            // Bubble i shows the position i intervals back. For example, with a 5 s interval and
            // 10 bubbles, it covers 0 s to 45 s ago. Missing samples leave gaps and do not shift
            // the labels.
            for ( int index = 0; index < count; index++ )
            {
                var time = now - TimeSpan.FromSeconds( index * interval.TotalSeconds );
                var item1 = worker.PositionBuffer.GetPosition( time, timeNow );

                if ( item1 != null )
                {
                    // The 'position' given is the one estimated by the engine to be the position of the
                    // GPS antenna (¿#1). The bubble however represents the vessel's reference point.
                    // Depending on mounting of the antenna this is unlikely to be the same point.
                    // Accordingly, adjust the position correctly depending on the heading and the offset
                    // of the antenna.
                    Offset offset = new Offset( 
                        worker.TargetsConfig.AntOffsetRight, 
                        worker.TargetsConfig.AntOffsetForward, 
                        0 );
                    // The current heading is applied to every past sample, not the heading at that
                    // sample's time.
                    item1 = item1.ApplyOffset( offset, new Heading( heading ) );

                    var point = GetBubblePoint( 
                        item1.East, 
                        item1.North, 
                        worker.UserConfig.BubbleTrailScaleRadius );
                    var bubble = new BubbleBase();
                    bubble.X = point.X;
                    bubble.Y = point.Y;
                    bubble.Visibility = Visibility.Visible;
                    bubble.Label = string.Format( "{0}", index );
                    // Newer bubbles get a higher ZOrder. Index 0 gets count and the oldest gets 1.
                    bubble.ZOrder = count - index;

                    // Set some entries to be less visible, and therefore allow others to stand out.
                    if ( index < count - 2 )
                    {
                        // Stand out
                        bubble.Opacity = 1.0;
                    }
                    else if ( index == count - 2 )
                    {
                        // Less visible
                        bubble.Opacity = 0.5;
                    }
                    else if ( index == count - 1 )
                    {
                        // Even less visible
                        bubble.Opacity = 0.25;
                    }

                    bubbles.Add( bubble );
                }
            }

            return bubbles;
        }


        /// <summary>
        /// Truncates down to the start of the interval. For example, 12:00:07 with a 5 s interval
        /// gives 12:00:05.
        /// </summary>
        public static DateTime RoundDateTimeToInterval( DateTime time, TimeSpan interval )
        {
            var value = time.Ticks;
            var value1 = value - ( value % interval.Ticks );
            return new DateTime( value1 );
        }


        /// <summary>
        /// Scales metres to fractions of maxScale. For example, east 50 with a scale of 100 gives X
        /// 0.5. A maxScale of zero would produce infinity or NaN.
        /// </summary>
        public static Point GetBubblePoint( double east, double north, double maxScale )
        {
            east  /= maxScale;
            north /= maxScale;
            return (new Point( east, north ));
        }
    }
}
