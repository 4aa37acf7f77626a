namespace Lorlerix.API.CorrectionDevice
{
    using System;
    using Lorlerix.API;
    using Lorlerix.API.Device;
    using Lorlerix.API.Tools;
    using System.Collections.Generic;
    using IXMETRA.AppDefn.IO;

    /// <summary>
    /// Manages multiple station latency input data sets.
    /// </summary>
    public class StationLatencyManager
    {
        /// <summary>
        /// Enables listening to events about the station latencies changing.
        /// </summary>
        public event IStationLatencyInputDataHandler StationLatencyDataChanged;

        public delegate void LatencyServicesHandler(StationLatencyManager manager);

        public event LatencyServicesHandler LatencyServicesChanged;

        /// <summary>
        /// Gets a collection of all current latency inputs.
        /// </summary>
        public ICollection<IStationLatencyInputData> LatencyInputs
        {
            get 
            {
                // Returns a new list on each call, so callers may hold or change it without
                // affecting the manager's own set of inputs.
                List<IStationLatencyInputData> temp = new List<IStationLatencyInputData>();
                foreach (var inputData in this.inputDataHandlers)
                {
                    temp.Add(inputData);
                }
                return temp;
            }
        }
        /// <summary>
        /// Finds all latency inputs that are for a specific correction device.
        /// </summary>
        /// <param name="device">Correction device to filter the latency inputs</param>
        /// <returns>Zero or more latency inputs</returns>
        public ICollection<IStationLatencyInputData> FindLatencyInputData(ICorrectionDevice device)
        {
            // Devices are matched by reference, so an equivalent but different device object finds
            // nothing.
            List<IStationLatencyInputData> temp = new List<IStationLatencyInputData>();
            foreach (var inputData in this.inputDataHandlers)
            {
                if (inputData.Device == device)
                {
                    temp.Add(inputData);
                }
            }
            return temp;
        }
        /// <summary>
        /// Finds all latency inputs that are for a specific correction service.
        /// </summary>
        /// <param name="service">Correction service name to filter the latency inputs</param>
        /// <returns>Zero or more latency inputs</returns>
        public ICollection<IStationLatencyInputData> FindLatencyInputData(string service)
        {
            List<IStationLatencyInputData> temp = new List<IStationLatencyInputData>();
            // Names compare with ToLower on both sides, so the match is case-insensitive; a null
            // service name throws here.
            string filter = service.ToLower();
            foreach (var inputData in this.inputDataHandlers)
            {
                if (inputData.ServiceName.ToLower() == filter)
                {
                    temp.Add(inputData);
                }
            }
            return temp;
        }
        /// <summary>
        /// Finds a latency inputs that is for a service and correction device.
        /// </summary>
        /// <param name="service">Correction service name</param>
        /// <param name="device">Correction device</param>
        /// <returns>A latency input or null</returns>
        public IStationLatencyInputData FindLatencyInputData(string service, ICorrectionDevice device)
        {
            IStationLatencyInputData result = null;

            // At most one input exists per service name and device pair, because AddService skips
            // duplicates, so the first match is the only one.
            string filter = service.ToLower();
            foreach (var inputData in this.inputDataHandlers)
            {
                if (inputData.Device == device 
                    && inputData.ServiceName.ToLower() == filter )
                {
                    result = inputData;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Finds all latency inputs that are for a specific correction service.
        /// </summary>
        /// <param name="serviceDesc">Correction service descriptor to filter the latency inputs</param>
        /// <returns>Zero or more latency inputs</returns>
        public ICollection<IStationLatencyInputData> FindLatencyInputData(IServiceDesc serviceDesc)
        {
            return this.FindLatencyInputData(serviceDesc.Name);
        }
        /// <summary>
        /// Finds a latency inputs that is for a service and correction device.
        /// </summary>
        /// <param name="serviceDesc">Correction service descriptor</param>
        /// <param name="device">Correction device</param>
        /// <returns>A latency input or null</returns>
        public IStationLatencyInputData FindLatencyInputData(IServiceDesc serviceDesc, ICorrectionDevice device)
        {
            return this.FindLatencyInputData(serviceDesc.Name, device);
        }
        /// <summary>
        /// Adds a service input.
        /// </summary>
        /// <param name="inputData">Input data to add</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        public void AddService(StationLatencyInputData inputData, RTCMComponent rtcmSource)
        {
            // A second input for the same service name and device is dropped without notice: it is
            // not subscribed, not stored and no change event fires.
            IStationLatencyInputData existingInput = this.FindLatencyInputData(inputData.ServiceName, inputData.Device);
            if (existingInput != null)
            {
                return;
            }

            this.inputDataHandlers.Add(inputData);
            // Latency changes from each stored input are relayed through this manager's
            // StationLatencyDataChanged event.
            inputData.StationLatencyDataChanged += new IStationLatencyInputDataHandler(FireLatencyUpdate);
            this.FireLatencyServiceChange();
        }
        /// <summary>
        /// Adds a MF (IALA) input.
        /// </summary>
        /// <param name="device">Correction device holding MF receiver</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for MF (IALA)</returns>
        public IStationLatencyInputData AddIALA(ICorrectionDevice device, RTCMComponent rtcmSource)
        {
            // Each Add method returns the existing input for the service and device rather than
            // making a second one, so repeated calls are harmless.
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.MF.Name, device);
            if (input != null)
            {
                return input;
            }
            
            StationLatencyInputData ialaInput = new StationLatencyInputData(ServiceDirectory.MF, device, rtcmSource);
            // The MF input listens on the beacon band and passes only RTCM message types 1, 2, 3,
            // 9 and 15.
            ialaInput.EnsureBand(ChannelBandType.MF);
            ialaInput.ClientFilter = this.BuildMessageFilter(ialaTypes);
            this.AddService(ialaInput, rtcmSource);
            return ialaInput;
        }
        /// <summary>
        /// Adds a UHF input.
        /// </summary>
        /// <param name="device">Correction device holding UHF receiver</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for UHF</returns>
        public IStationLatencyInputData AddUHF(ICorrectionDevice device, RTCMComponent rtcmSource)
        {
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.UHF.Name, device);
            if (input != null)
            {
                return input;
            }

            StationLatencyInputData uhfInput = new StationLatencyInputData(ServiceDirectory.UHF, device, rtcmSource);
            // The UHF input gets no client filter, so every message from the RTCM source reaches
            // it.
            uhfInput.EnsureBand(ChannelBandType.UHF);
            this.AddService(uhfInput, rtcmSource);
            return uhfInput;
        }        
        /// <summary>
        /// Adds an HF input.
        /// </summary>
        /// <param name="device">Correction device holding HF receiver</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for HF</returns>
        public IStationLatencyInputData AddHF(ICorrectionDevice device, RTCMComponent rtcmSource)
        {
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.HF.Name, device);
            if (input != null)
            {
                return input;
            }
            // The HF input sets up its own band and filter in its constructor, so no EnsureBand
            // call is made here.
            HFStationLatencyInputData hfInput = new HFStationLatencyInputData(device,rtcmSource);
            this.AddService(hfInput, rtcmSource);
            return hfInput;
        }
        /// <summary>
        /// Adds an Ultra input, where Ultra is an L1 L2 CA LOWL solution.
        /// </summary>
        /// <param name="device">Correction device holding LLDemod</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for Ultra</returns>
        public IStationLatencyInputData AddUltra(IDemodulator device, RTCMComponent rtcmSource)
        {
            return this.AddUltra(device, rtcmSource, false);
        }
        /// <summary>
        /// Adds an Apex input, where Apex is an L1 L2 CA RTK solution.
        /// </summary>
        /// <param name="device">Correction device holding LLDemod</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for Apex</returns>
        public IStationLatencyInputData AddApex(IDemodulator device, RTCMComponent rtcmSource)
        {
            return this.AddApex(device, rtcmSource, false);
        }
        /// <summary>
        /// Adds an Ultra input, where Ultra is an L1 L2 CA LOWL solution.
        /// </summary>
        /// <param name="device">Correction device holding LLDemod</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <param name="isG2">True if GPS 2 is in use (Ultra G2)</param>
        /// <returns>Input data for Ultra</returns>
        public IStationLatencyInputData AddUltra(IDemodulator device, RTCMComponent rtcmSource, bool isG2)
        {
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.Ultra.Name, device);
            if (input != null)
            {
                return input;
            }

            // The isG2 flag does not change what is built; Ultra with and without it yields the
            // same input.
            UltraStationLatencyInputData ultraInput = new UltraStationLatencyInputData(device, rtcmSource);
            ultraInput.EnsureBand(ChannelBandType.LBand);
            this.AddService(ultraInput, rtcmSource);
            return ultraInput;
        }
        /// <summary>
        /// Adds an Apex input, where Apex is an L1 L2 CA RTK solution.
        /// </summary>
        /// <param name="device">Correction device holding LLDemod</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <param name="isG2">True if GPS 2 is in use (Ultra G2)</param>
        /// <returns>Input data for Apex</returns>
        public IStationLatencyInputData AddApex(IDemodulator device, RTCMComponent rtcmSource, bool isG2)
        {
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.Apex.Name, device);
            if (input != null)
            {
                return input;
            }

            // The isG2 flag does not change what is built; Apex with and without it yields the
            // same input.
            ApexStationLatencyInputData apexInput = new ApexStationLatencyInputData(device, rtcmSource);
            apexInput.EnsureBand(ChannelBandType.LBand);
            this.AddService(apexInput, rtcmSource);
            return apexInput;
        }
        /// <summary>
        /// Adds a Std input, where Std is an L1 CA LOWL solution.
        /// </summary>
        /// <param name="device">Correction device holding LLDemod</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for Std</returns>
        public IStationLatencyInputData AddStd(IDemodulator device, RTCMComponent rtcmSource)
        {
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.Standard.Name, device);
            if (input != null)
            {
                return input;
            }

            StationLatencyInputData stdInput = new StationLatencyInputData(ServiceDirectory.Standard, device, rtcmSource);
            stdInput.EnsureBand(ChannelBandType.LBand);

            // Both filters are combined: only stations with ID 100 or above, and only message type
            // 1, reach the Std input.
            AggregateRTCMFilter stdFilter = new AggregateRTCMFilter();
            stdFilter.AddFilter(new StationRangeRTCMFilter(100, StationRangeRTCMFilter.LimitType.LowerInclusive));
            stdFilter.AddFilter(this.BuildMessageFilter(stdTypes));

            stdInput.ClientFilter = stdFilter;
            this.AddService(stdInput, rtcmSource);
            return stdInput;
        }
        /// <summary>
        /// Adds a Std Plus input, where Std Plus is an PPP solution for L1 CA.
        /// </summary>
        /// <param name="device">Correction device holding LLDemod</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for Std Plus</returns>
        public IStationLatencyInputData AddStdPlus(IDemodulator device, RTCMComponent rtcmSource)
        {
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.StandardPlus.Name, device);
            if (input != null)
            {
                return input;
            }
            StationLatencyInputData stdPlusInput = new StationLatencyInputData(ServiceDirectory.StandardPlus, device, rtcmSource);
            stdPlusInput.EnsureBand(ChannelBandType.LBand);
            // Std Plus passes only RTCM message type 15.
            stdPlusInput.ClientFilter = this.BuildMessageFilter(PPPTypes);
            this.AddService(stdPlusInput, rtcmSource);
            return stdPlusInput;
        }
        /// <summary>
        /// Adds a GLONASS input, where GLONASS is an L1 C/A LOWL PPP solution.
        /// </summary>
        /// <param name="device">Correction device holding LLDemod</param>
        /// <param name="rtcmSource">RTCM reporting any messages</param>
        /// <returns>Input data for GLONASS</returns>
        public IStationLatencyInputData AddGlonass(IDemodulator device, RTCMComponent rtcmSource)
        {
            IStationLatencyInputData input = this.FindLatencyInputData(ServiceDirectory.Glonass.Name, device);
            if (input != null)
            {
                return input;
            }

            StationLatencyInputData glonassInput = new StationLatencyInputData(ServiceDirectory.Glonass, device, rtcmSource);
            glonassInput.EnsureBand(ChannelBandType.LBand);
            // GLONASS passes only RTCM message type 31 (0x1f).
            glonassInput.ClientFilter = this.BuildMessageFilter(glonassTypes);
            this.AddService(glonassInput, rtcmSource);
            return glonassInput;
        }

        /// <summary>
        /// Removes an input.
        /// </summary>
        /// <param name="inputData">Latency input data to remove</param>
        public void RemoveInputData(IStationLatencyInputData inputData)
        {
            // Stop processing of stale input and dispose of it.
            inputData.StationLatencyDataChanged -= new IStationLatencyInputDataHandler(this.FireLatencyUpdate);

            // Inputs that are not StationLatencyInputData are unsubscribed but neither removed nor
            // disposed, since the list holds only that type.
            StationLatencyInputData instance = inputData as StationLatencyInputData;
            if (instance != null)
            {
                if (this.inputDataHandlers.Remove(instance))
                {
                    // The change event fires only when the input was really in the list, yet the
                    // instance is disposed either way.
                    this.FireLatencyServiceChange();
                }
                instance.Dispose();
            }
        }
        /// <summary>
        /// Removes all inputs for a correction device.
        /// </summary>
        /// <param name="device">Correction device holding services</param>
        public void RemoveInputData(ICorrectionDevice device)
        {
            // Matches are gathered first and removed afterwards, since removing from the list
            // while enumerating it would throw.
            List<IStationLatencyInputData> deletions = new List<IStationLatencyInputData>();
            foreach (var inputData in this.inputDataHandlers)
            {
                if (inputData.Device == device)
                {
                    deletions.Add(inputData);
                }
            }
            foreach (var deletion in deletions)
            {
                this.RemoveInputData(deletion);
            }
        }
        /// <summary>
        /// Removes input for a service.
        /// </summary>
        /// <param name="device">Correction device holding service</param>
        /// <param name="service">Service to remove</param>
        public void RemoveInputData(ICorrectionDevice device, string service)
        {
            List<IStationLatencyInputData> deletions = new List<IStationLatencyInputData>();
            string filter = service.ToLower();
            foreach (var inputData in this.inputDataHandlers)
            {
                if (inputData.Device == device
                    && inputData.ServiceName.ToLower() == filter)
                {
                    // Book mark for deletion.
                    deletions.Add(inputData);
                }
            }

            foreach (var deletion in deletions)
            {
                this.RemoveInputData(deletion);
            }
        }

        /// <summary>
        /// Cycles all input data instances, allowing controllers to observe and report latencies.
        /// </summary>
        public void Cycle()
        {
            // Inputs are cycled in the order they were added.
            foreach (var inputData in this.inputDataHandlers)
            {
                inputData.Cycle();
            }
        }

        private static int[] ialaTypes = new int[] { 1, 2, 3, 9, 15 };
        private static int[] stdTypes = new int[] { 1 };
        private static int[] PPPTypes = new int[] { 15 };
        private static int[] glonassTypes = new int[] { 0x1f };

        /// <summary>
        /// The params array lets callers pass one of the static type tables or a list of single
        /// values.
        /// </summary>
        private IRTCMFilter BuildMessageFilter(params int[] messageTypes)
        {
            return new TypedRTCMFilter(messageTypes);
        }

        private void FireLatencyServiceChange()
        {
            if(this.LatencyServicesChanged != null)
            {
                this.LatencyServicesChanged(this);
            }
        }

        private void FireLatencyUpdate(IStationLatencyInputData input)
        {
            if (this.StationLatencyDataChanged != null)
            {
                this.StationLatencyDataChanged(input);
            }
        }
        /// <summary>
        /// Holds the concrete type so RemoveInputData can dispose what it removes.
        /// </summary>
        private List<StationLatencyInputData> inputDataHandlers = new List<StationLatencyInputData>();
    }

}
