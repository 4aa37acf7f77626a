using System;
using IXMETRA;
using IXMETRA.IO;

namespace Dravonix.LBandDecoder
{
  /// <summary>
  /// Component that handles the decoding of messages from an LBR1 beacon receiver.
  /// </summary>
  public class LBR1Component
  {
    /// <summary>
    /// A flag that states whether a subscription message with LBand type 59 has been recieved.
    /// </summary>
    private bool hasType59;
    /// <summary>
    /// The timer age, in milliseconds, at which the last subscription message was received.
    /// </summary>
    private double lastSubscriptionMessageMS;
    /// <summary>
    /// The <see cref="Message"/> decoder.
    /// </summary>
    private Decoder decoder;
    /// <summary>
    /// The id of the current message response.
    /// </summary>
    private string currentMessageResponse;
    /// <summary>
    /// The LBR1 beacon status monitor.
    /// </summary>
    private Status status;
    /// <summary>
    /// The Lband <see cref="StandardDevice"/> used to read in lband messages
    /// </summary>
    private IDevice lbandDevice;

    /// <summary>
    /// Initializes a new instance of the <see cref="LBR1Component"/> class.
    /// </summary>
    public LBR1Component()
    {
      status = new Status();
      decoder = new Decoder();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LBR1Component"/> class with the specified device
    /// </summary>
    /// <param name="device">The device.</param>
    public LBR1Component(IDevice device)
    {
      status = new Status();
      decoder = new Decoder();
      SetDevice(device);
    }

    /// <summary>
    /// Called when bytes are received from the associated L-Band device.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    private void OnBytesIn(Bytes bytes)
    {
      //Check for 1 or more bytes
      if (bytes.Length < 1)
      {
        return;
      }

      //Add all bytes from this cycle to be checked for messages
      for (int i = 0, count = bytes.Length; i < count; i++)
      {
        //Check if decoder has found a new message or data for the current message
        switch (decoder.AddByte(bytes[i]))
        {
          //each of the following cases mean more bytes are needed before another message is
          //complete or an existing completed
          case Decoder.Status.Searching:
            break;
          case Decoder.Status.Reading:
            break;
          case Decoder.Status.Corrupt:
            break;
          case Decoder.Status.MessageStart:
            // A new message has begun - clean up and store the response info as it is the 
            // last chance to ake this info
            Message clearedMessage = decoder.GetMessage();
            currentMessageResponse = clearedMessage.ResponseInfo;
            break;
          case Decoder.Status.NewMessage:
            // Decoder has found a message that is ready to have data extracted
            decoder.GetData();
            Message newMessage = decoder.GetMessage();
            newMessage.ResponseInfo = currentMessageResponse;
            // The timestamp is local time at decode, not a time from the receiver.
            newMessage.TimeStamp = DateTime.Now;
            OnDecodeMessage(newMessage);
            break;
        }
      }
    }

    /// <summary>
    /// Called when a new message is found.
    /// </summary>
    /// <param name="message">The message.</param>
    private void OnDecodeMessage(Message message)
    {
      //Do not handle invalid message or replies to queries, which are handled by the 
      //decoder directly
      if (!message.IsValid) { return; }
      // Query replies are handled by the decoder itself.
      if (message.IsQuery) { return; }

      //Handle SBF message by attempting to update the status
      if (message.IsSBF)
      {
        if (status.SetFrom(message))
        {
          //If update was successful, notify all subscribers
          Utility.FireHandler(StatusUpdated, this);
        }
      }
      else if (message.IsValid)
      {
        //Create subscription message, set status and last updated time
        LorlerixSubscriptionMessage subMessage = new LorlerixSubscriptionMessage(message);
        if (subMessage.IsValid)
        {
          // The flag follows the latest valid subscription message, so it can turn off as well as
          // on.
          bool v = subMessage.HasMessageType(59);
          this.SetHasType59(v);
          // Kept as a timer age so callers can judge how stale the subscription state is.
          this.lastSubscriptionMessageMS = Timer.AgeMS;
        }
      }
    }

    /// <summary>
    /// Occurs when the L-band RTK capability of the beacon device changes (i.e. whether it reads
    /// RTK corrections via the l-band message stream).
    /// </summary>
    public event EventHandler HasType59Changed;

    /// <summary>
    /// Gets a value indicating whether the <see href="LBR1Component"></see> has L-Band RTK <see href="RTK"/> capability.
    /// </summary>
    /// <value><c>true</c> if the <see href="LBR1Component"></see> has L-Band <see href="RTK"/> capability; otherwise, <c>false</c>.</value>
    public bool HasType59
    {
      get { return hasType59; }
    }

    /// <summary>
    /// Gets the timer age, in milliseconds, at which the last subscription message was received.
    /// </summary>
    /// <value>The timer age of the last subscription message.</value>
    public double LastSubscriptionMessageAgeMS
    {
      get { return lastSubscriptionMessageMS; }
    }

    /// <summary>
    /// Sets whether the lbr1 has an lband correction for RTK.
    /// </summary>
    /// <param name="hasType59">if set to <c>true</c> [has type59].</param>
    private void SetHasType59(bool hasType59)
    {
      if (this.hasType59 == hasType59) { return; }
      this.hasType59 = hasType59;
      Utility.FireHandler(this.HasType59Changed, this);
    }

    /// <summary>
    /// Occurs when status is updated.
    /// </summary>
    public event EventHandler StatusUpdated;

    /// <summary>
    /// Gets the beacon status.
    /// </summary>
    /// <value>The status.</value>
    public ILBandStatus Status
    {
      get { return status; }
    }

    /// <summary>
    /// Gets or sets the L-band device.
    /// </summary>
    /// <value>The L-band device.</value>
    public IDevice LBandDevice
    {
      get
      {
        return lbandDevice;
      }
      set
      {
        SetDevice(value);
      }
    }

    /// <summary>
    /// Sets the device for the L-band <see cref="StandardDevice"/> to use.
    /// </summary>
    /// <param name="device">The device.</param>
    private void SetDevice(IDevice device)
    {
      if (lbandDevice != null)
      {
        // Unhooking the old device first keeps bytes from two devices from reaching the same
        // decoder.
        lbandDevice.OnBytes -= OnBytesIn;
      }
      lbandDevice = device;
      if(lbandDevice != null)
      {
        lbandDevice.OnBytes += OnBytesIn;
      }
    }
  }
}
