/*
 * Relays events through a fixed delegate whose target can be set or replaced later. Remoter and
 * CallbackRemoter derive from MarshalByRefObject and forward Fire to whatever handler Set last
 * stored. TimerRemoter wraps a Remoter, hands out that Remoter's Fire, and sends each firing on to
 * its own handler.
 */
using System;
using IXMETRA.IO;

namespace Lorlerix.Work
{
public class Remoter : MarshalByRefObject
{
  private EventHandler fire;
  private EventHandler toFire;

  public Remoter()
  {
    // Fire is created once, so a delegate handed out earlier stays valid while Set swaps the
    // target behind it.
    fire=new EventHandler(OnFire);
  }

  public void OnFire(object sender,EventArgs args)
  {
    if (toFire != null)
      toFire(sender,args);
  }

  public void Set(EventHandler handler)
  {
    toFire=handler;
  }

  public EventHandler Fire
  { get {return fire;} }
}

public class TimerRemoter
{
  private Remoter remoter;
  private IXMETRA.Timer timer;
  private EventHandler handler;

  public TimerRemoter(IXMETRA.Timer _timer)
  {
    remoter=new Remoter();
    remoter.Set(new EventHandler(OnFire));
    timer=_timer;
  }

  public TimerRemoter()
  {
    remoter=new Remoter();
    remoter.Set(new EventHandler(OnFire));
    timer=IXMETRA.Timer.UI;
  }

  public void OnFire(object sender,EventArgs args)
  {
    if (handler == null)
      return;

    // Without a timer the handler runs at once on the calling thread with this as sender.
    // Otherwise the handler is passed to the timer's FireNextCycle.
    if (timer == null)
    {handler(this,EventArgs.Empty);}
    else
    {timer.FireNextCycle(handler);}
  }

  public void Set(EventHandler _handler)
  {
    handler=_handler;
  }

  public EventHandler Fire
  { get {return remoter.Fire;} }
}

public class CallbackRemoter : MarshalByRefObject
{
  private BytesHandler fire;
  private BytesHandler toFire;

  public CallbackRemoter()
  {
    fire=new BytesHandler(OnFire);
  }

  public void OnFire(Bytes bytes)
  {
    if (toFire != null)
      toFire(bytes);
  }

  public void Set(BytesHandler handler)
  {
    toFire=handler;
  }

  public BytesHandler Fire
  { get {return fire;} }
}
}
