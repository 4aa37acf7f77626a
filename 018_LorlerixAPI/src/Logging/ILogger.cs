using System;
using System.Collections.Generic;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// A source for an ALF log: static data written once per file plus a live byte stream.
    /// </summary>
    public interface ILogger
    {
        ALFStream.Type DataType { get; }
        ALFStream.Type CompType { get; }
        Bytes StaticData { get; }
        event EventHandler StaticDataChanged;
        event BytesHandler LiveStream;
    }

    /// <summary>
    /// An indexed set of loggers.
    /// </summary>
    public interface ILoggerSet : IEnumerable<ILogger>
    {
        int Count { get; }
        ILogger this[int index] { get; }
    }

    /// <summary>
    /// Where a device reports its events, and under which source name.
    /// </summary>
    public interface ILoggingSetup
    {
        IEventLog EventLogger { get; set; }
        string LogSource { get; set; }
    }
}
