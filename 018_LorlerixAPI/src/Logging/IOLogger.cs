/*
 * A logger that forwards every live byte chunk it is given to its LiveStream subscribers, and
 * exposes one static-data buffer created at construction. Its data and component stream types
 * default to the IO data and IO device types of ALFStream and can be changed later.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public class IOLogger :
        ILogger
    {
        /// <summary>
        /// Chains to the two-argument constructor with the same defaults that the field
        /// initializers use.
        /// </summary>
        public IOLogger() :
            this(IXMETRA.IO.ALFStream.IODataType, IXMETRA.IO.ALFStream.IODeviceType)
        { }
        public IOLogger(ALFStream.Type dataType, ALFStream.Type compType)
        {
            staticBytes = new IXMETRA.IO.Bytes();
            this.dataType = dataType;
            this.compType = compType;
        }

        /// <summary>
        /// Both constructors end in the two-argument one, which overwrites this initializer with
        /// its argument.
        /// </summary>
        private ALFStream.Type dataType = IXMETRA.IO.ALFStream.IODataType;
        public ALFStream.Type DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        private ALFStream.Type compType = IXMETRA.IO.ALFStream.IODeviceType;
        public ALFStream.Type CompType
        {
            get { return compType; }
            set { compType = value; }
        }

        IXMETRA.IO.Bytes staticBytes;
        public IXMETRA.IO.Bytes StaticData
        {
            get { return staticBytes; }
        }

        /// <summary>
        /// The same chunk goes to the subscribers synchronously, on the caller's thread. With no
        /// subscribers it is dropped, and nothing is buffered.
        /// </summary>
        public void LiveBytesInput(IXMETRA.IO.Bytes bytes)
        {
            if (bytesOut != null)
            {
                bytesOut(bytes);
            }
        }

        public event System.EventHandler StaticDataChanged
        {
            add { staticChanged += value; }
            remove { staticChanged -= value; }
        }
        public event BytesHandler LiveStream
        {
            add { bytesOut += value; }
            remove { bytesOut -= value; }
        }

        private System.EventHandler staticChanged;
        private BytesHandler bytesOut;
    }
}
