namespace Lorlerix.Device.TTP
{
    /// <summary>
    /// Numeric values travel in API responses, so existing numbers must stay unchanged.
    /// </summary>
    public enum ErrorCode
    {   // Error codes returned in ASN1 body named "response"
        // These values go back in API response parameter. The SetParameter control uses an ErrorCode TextValue map to display labels
        UnknownError = -1,
        SuccessfulCommand = 0,		// Completed successfully 
        UnrecognisedCommand = 1,	// The command was not recognised
        InvalidParameter = 2,		// Invalid parameter (is out of range, incorrect device, etc) 
        InsufficientSystemResources = 3,	// Processor overload, no memory 
        NetworkSocketError = 4,		// Network socket error

        RoutingBufferOverflow = 100,// Routing task small for command/messages to send 

        ThermalError = 200,			// Over-Temperature error

        DiskNotMounted = 300		// Unable to access disk 
    }

}
