using System;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;
using Lorlerix.API;
using System.Collections.Generic;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// class base information implementation for the Valid Model info.
    /// </summary>
    public class ValidModel : GPSInfo, IWelterexInfo
    {
        #region Initialised

        /// <summary>
		/// Construct an instance.
		/// </summary>
		public ValidModel() : base(ValidModel.Ident, ValidModel.Type, ValidModel.Type)
		{
		}
		#endregion

		#region Implementation of IWelterexInfo.
		/// <summary>
		/// Fill the values in this structure based on the specified WelteRex 
		/// message.
		/// </summary>
		/// 
		/// <param name="message">
		/// WelteRex message with these data.
		/// </param>
		/// 
		/// <returns>
		/// True if the values are valid, false if not.
		/// </returns>
		public virtual bool SetFrom(Message message)
		{
            if (message.IsQuery) return false;
            // Unlike the SV messages, this one does not clear earlier contents first. A failed
            // parse returns false but can leave models holding a partial list.
            if (message.GetType() != ValidModel.Type) return false;

            bool isValid = true;

            try
            {
                IXMETRA.IO.Bytes bytes = message.Data;
                IXMETRA.IO.BytesReader br = new IXMETRA.IO.BytesReader(bytes);
                IXMETRA.IO.OrderedBinaryReader obr = new IXMETRA.IO.OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);

                When = message.When;
                // The count comes from the message and is not bounded; a short message stops at
                // the end of the data through the exception below.
                numberOfModels = obr.ReadULong();
                models = new List<Model>();
                // The list is replaced on each parse, so calling again does not append to earlier
                // results.
                for(int count = 0; count < numberOfModels; count++)
                {
                    Model model = new Model();
                    model.setFrom(obr);
                    models.Add(model);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return isValid;
		}
		#endregion

        #region Members

        private uint numberOfModels;
        private List<Model> m_models;

        #endregion

        public List<Model> models
        {
            get { return m_models; }
            set { m_models = value; }
        }

        /// <summary>
        /// The type name.
        /// </summary>
        public static string Type = "ValidModel";

        /// <summary>
        /// The unique identifier.
        /// </summary>
        public static int Ident = 206;

        /// <summary>
        /// Model class.
        /// </summary>
        public struct Model
        {
            public string model;
            public uint expiryYear;
            public uint expiryMonth;
            public uint expiryDay;

            public void reset()
            {
                // Model is a struct, so setFrom and reset change the copy they are called on; the
                // loop above calls setFrom before adding the model to the list.
                model = "";
                expiryYear = 0;
                expiryMonth = 0;
                expiryDay = 0;
            }

            public void setFrom(OrderedBinaryReader reader)
            {
                reset();

                char buffer;
                // The model name is a fixed 12-character field, and it is cut at the first NUL.
                // "ABC" followed by nine NULs becomes "ABC".
                for (int count = 0; count < 12; count++)
                {
                    buffer = reader.ReadChar();
                    model += buffer;
                }
                int end = model.IndexOf('\0');
                if (end >= 0) model = model.Substring(0, end);

                // The expiry date is stored as three separate 32-bit values: year, month and day.
                expiryYear = reader.ReadULong();
                expiryMonth = reader.ReadULong();
                expiryDay = reader.ReadULong();
            }
        }
    }
}
