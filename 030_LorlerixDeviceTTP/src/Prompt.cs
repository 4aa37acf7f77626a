/*
 * Collects ITTPInfo results through AddInfo and exposes that same live list as LastInfo, so
 * callers can change it. OriginalType stays null until UpdateFromOriginal copies a message's type.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.Device.TTP {
    public class Prompt : ITTPInfo {
        List<ITTPInfo> info = new List<ITTPInfo>( );

        public Prompt( ) {
            OriginalType = null;
        }
        public void AddInfo( ITTPInfo newInfo ) {
            info.Add( newInfo );
        }

        public string TheType { get { return "Prompt"; } }
        public IList<ITTPInfo> LastInfo { get { return info; } }

        public string OriginalType { get; private set; }
        public void UpdateFromOriginal(Message original) {
            this.OriginalType = original.Type;
        }
    }
}
