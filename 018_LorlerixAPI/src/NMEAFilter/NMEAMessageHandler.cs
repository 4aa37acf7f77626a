/*
 * Callback signature that receives one NMEA message as a string.
 */
using System;

namespace Lorlerix.API.NMEAFilter
{
    public delegate void NMEAMessageHandler(String msg);
}
