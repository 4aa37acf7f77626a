/*
 * Turns the worker's per-sentence arrival states and its connection state into display values: one
 * traffic-light status per NMEA sentence type, plus a single error message. NMEAInputBase only
 * holds these values and routes every write through the BaseViewModel helpers, together with the
 * property's name. NMEAInputModel.Update reads worker.Status and worker.ConnectionState and
 * assigns all of them in one pass. Nothing here changes on its own, so the shown values stay as
 * they are until Update is called again.
 */
using System.Windows;
using Dravonix.Work;



namespace Dravonix.Model
{
    #region NMEAInputBase

    public class NMEAInputBase : BaseViewModel
    {
        /// <summary>
        /// Every light starts as NOTSET, the same value GetTrafficLight gives for NotReceived, and
        /// the message starts empty. Visibility is left at its enum default, Visible.
        /// </summary>
        public NMEAInputBase()
        {
            this.errorMessage = string.Empty;
            this.gga = TrafficLightStatus.NOTSET;
            this.zda = TrafficLightStatus.NOTSET;
            this.gst = TrafficLightStatus.NOTSET;
            this.gsv = TrafficLightStatus.NOTSET;
            this.gsa = TrafficLightStatus.NOTSET;
            this.vtg = TrafficLightStatus.NOTSET;
            this.heading = TrafficLightStatus.NOTSET;
        }

        #region properties

        public TrafficLightStatus GGA
        {
            get
            {
                return this.gga;
            }
            set
            {
                this.UpdateEnum<TrafficLightStatus>(ref this.gga, value, "GGA");
            }
        }

        public TrafficLightStatus ZDA
        {
            get
            {
                return this.zda;
            }
            set
            {
                this.UpdateEnum<TrafficLightStatus>(ref this.zda, value, "ZDA");
            }
        }

        public TrafficLightStatus GST
        {
            get
            {
                return this.gst;
            }
            set
            {
                this.UpdateEnum<TrafficLightStatus>(ref this.gst, value, "GST");
            }
        }

        public TrafficLightStatus GSV
        {
            get
            {
                return this.gsv;
            }
            set
            {
                this.UpdateEnum<TrafficLightStatus>(ref this.gsv, value, "GSV");
            }
        }

        public TrafficLightStatus GSA
        {
            get
            {
                return this.gsa;
            }
            set
            {
                this.UpdateEnum<TrafficLightStatus>(ref this.gsa, value, "GSA");
            }
        }

        public TrafficLightStatus VTG
        {
            get
            {
                return this.vtg;
            }
            set
            {
                this.UpdateEnum<TrafficLightStatus>(ref this.vtg, value, "VTG");
            }
        }

        public TrafficLightStatus Heading
        {
            get
            {
                return this.heading;
            }
            set
            {
                this.UpdateEnum<TrafficLightStatus>(ref this.heading, value, "Heading");
            }
        }

        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }
            set
            {
                this.UpdateString(ref this.errorMessage, value, "ErrorMessage");
            }
        }

        public Visibility Visibility
        {
            get { return this.visibility; }
            set { this.UpdateEnum<Visibility>(ref this.visibility, value, ""); }
        }

        #endregion


        #region data
        private string errorMessage;
        private TrafficLightStatus gga;
        private TrafficLightStatus zda;
        private TrafficLightStatus gst;
        private TrafficLightStatus gsv;
        private TrafficLightStatus gsa;
        private TrafficLightStatus vtg;
        private TrafficLightStatus heading;
        private Visibility visibility;
        #endregion
    }

    #endregion

    #region NMEAInputModel

    public class NMEAInputModel : NMEAInputBase
    {
        //-------------------------------------------
        // NMEAInputModel
        //-------------------------------------------

        public NMEAInputModel(IWorker worker)
        {
            this.worker = worker;
        }

        //-----------------------------------------
        // public methods
        //-----------------------------------------

        public void Update()
        {
            // The message is worked out first, from the connection state; GetDetailedMessage reads
            // the same Status values that the lights below use.
            this.ErrorMessage = this.GetErrorMessage(worker.ConnectionState);

            this.GGA = GetTrafficLight(worker.Status.GGA);
            this.ZDA = GetTrafficLight(worker.Status.ZDA);
            this.GST = GetTrafficLight(worker.Status.GST);
            this.GSV = GetTrafficLight(worker.Status.GSV);
            this.GSA = GetTrafficLight(worker.Status.GSA);
            this.VTG = GetTrafficLight(worker.Status.VTG);
            // The Heading light comes from HeadingArrival rather than from a sentence field. VTG
            // and Heading have lights but play no part in GetDetailedMessage.
            this.Heading = GetTrafficLight(worker.Status.HeadingArrival);
        }

        /// <summary>
        /// An empty return means there is no message to show. It comes from the default case, and
        /// from a working connection whose data has no problem.
        /// </summary>
        private string GetErrorMessage(IOSystemConnectionState state)
        {
            switch (state)
            {
                case IOSystemConnectionState.Working:
                    return this.GetDetailedMessage();

                case IOSystemConnectionState.None:
                    return "No connection.";

                case IOSystemConnectionState.NotConnected:
                    return "Client socket unable to connect. Please check connection.";

                case IOSystemConnectionState.UnableToOpenHandle:
                    return "Unable to open handle. Serial port in use.";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Checks the five sentence types GGA, ZDA, GST, GSV and GSA. Each else-if chain stops at
        /// the first match, which sets the same flag as testing all five would. Incomplete data
        /// outranks good data: with GGA OK and GSV Incomplete, the result is the GNSS configuration
        /// message, not an empty string.
        /// </summary>
        private string GetDetailedMessage()
        {
            bool data = false;

            //check if any good data
            if (this.worker.Status.GGA == ArrivalState.OK)
            {
                data = true;
            }
            else if (this.worker.Status.ZDA == ArrivalState.OK)
            {
                data = true;
            }
            else if (this.worker.Status.GST == ArrivalState.OK)
            {
                data = true;
            }
            else if (this.worker.Status.GSV == ArrivalState.OK)
            {
                data = true;
            }
            else if (this.worker.Status.GSA == ArrivalState.OK)
            {
                data = true;
            }

            //check if any bad data
            bool badData = false;
            if (this.worker.Status.GGA == ArrivalState.Incomplete)
            {
                badData = true;
            }
            else if (this.worker.Status.ZDA == ArrivalState.Incomplete)
            {
                badData = true;
            }
            else if (this.worker.Status.GST == ArrivalState.Incomplete)
            {
                badData = true;
            }
            else if (this.worker.Status.GSV == ArrivalState.Incomplete)
            {
                badData = true;
            }
            else if (this.worker.Status.GSA == ArrivalState.Incomplete)
            {
                badData = true;
            }

            // The method returns empty only when none of the five is Incomplete and at least one
            // is OK. If all five are in states such as TimedOut or NotReceived, the no-data
            // message is returned.
            if (badData)
            {
                return "No valid GNSS data. Please check GNSS configuration.";
            }

            //one of the above types must be OK
            if (data == false)
            {
                return "No data. Please check connection.";
            }

            return "";
        }

        /// <summary>
        /// Incomplete maps to Warning and TimedOut to Alarm; NotReceived and any value not listed
        /// both give NOTSET.
        /// </summary>
        private TrafficLightStatus GetTrafficLight(ArrivalState arrival)
        {
            switch (arrival)
            {
                case ArrivalState.Incomplete:
                    return TrafficLightStatus.Warning;

                case ArrivalState.OK:
                    return TrafficLightStatus.OK;

                case ArrivalState.TimedOut:
                    return TrafficLightStatus.Alarm;

                case ArrivalState.NotReceived:
                default:
                    return TrafficLightStatus.NOTSET;
            }

        }
        #region data
        /// <summary>
        /// Read again on every Update; the model keeps no copy of the arrival states.
        /// </summary>
        private IWorker worker;
        #endregion
    }

    #endregion
}
