/*
 * Runs a command script against a device and reports its progress through events. StartScript
 * routes the device's incoming messages to the command queue, subscribes to the queue's
 * completion, expiry and cancellation events and to the script's progress, starts the queue,
 * enqueues the script and arms a kill timer. Every ending goes through StopScript: a queue event,
 * a fatal command, the timer or an explicit call. StopScript undoes the subscriptions, drops the
 * queue and fires the completion event. Original and executed command counts are kept per script
 * for callers to read.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.API.Tools
{
  public class Commissioner : ICommissioningMonitor
  {
    /// <summary>
    /// Notification that the commissioning script is starting
    /// </summary>
    public event EventHandler CommissioningStarting
    {
      add { evStartComm += value; }
      remove { evStartComm -= value; }
    }
    /// <summary>
    /// Notification that the commissioning script has completed
    /// </summary>
    public event EventHandler CommissioningComplete
    {
      add { evEndComm += value; }
      remove { evEndComm -= value; }
    }
    /// <summary>
    /// Progress indication during a script
    /// </summary>
    public event CommissioningProgressHandler ScriptProgress
    {
      add { evScriptProgress += value; }
      remove { evScriptProgress -= value; }
    }

    private string description = "Commissioner";

    public Commissioner(IDeviceDirect device, string description)
    {
      if (device == null)
      {
        throw new ArgumentNullException("device", "No device defined");
      }
      this.device = device;
      this.description = description;
      // The default is 300 seconds, or five minutes. StartScript reads this value when it arms the
      // timer, so a change applies from the next script on.
      KillThreshold = TimeSpan.FromSeconds(300);
      Logger = null;
      // The queue sends commands through the device's SendMessage; StopScript sets this to null,
      // and StartScript creates a new one for the next script.
      CommandQueue = new CommandQueue(new DeviceCommandSender(device.SendMessage));
      CommandQueue.Description = description;
    }

    /// <summary>
    /// Time to wait to kill a commissioning script.
    /// </summary>
    public TimeSpan KillThreshold { get; set; }

    /// <summary>
    /// Execution log for the commissioner
    /// </summary>
    public IEventLog Logger { get; set; }

    /// <summary>
    /// Access the command queue
    /// </summary>
    public CommandQueue CommandQueue { get; private set; }

    /// <summary>
    /// Original number of commands in command queue
    /// </summary>
    public int OriginalCommandCount { get { return originalCommandCount;  } }

    /// <summary>
    /// Number of transactions executed in last command script
    /// </summary>
    public int ExecutedCommandCount { get { return executedCommandCount; }}
    
    EventHandler evStartComm;
    EventHandler evEndComm;

    CommissioningProgressHandler evScriptProgress;

    TcpClient bwSocket;
    NetworkStream serverStream;

    List<IDeviceCommand> local;

    IDeviceDirect device;

    CommandScript script;

    int originalCommandCount;
    int executedCommandCount;
    
    /// <summary>
    /// Execute a script
    /// </summary>
    /// <param name="script"></param>
    public void StartScript(CommandScript script)
    {
      // A null script still raises the completion event before throwing, even though no start
      // event was fired.
      if (script == null)
      {
        FireEvent(evEndComm);
        throw new ArgumentNullException("script");
      }
      FireEvent(evStartComm);


      
      this.script = script;
      Log("Script started", script.Count+" commands", EventType.Normal);
      executedCommandCount = 0;
      originalCommandCount = script.Count;
      
      // Subscribed on every start and removed in StopScript. Removing a newly created delegate
      // works because delegates compare equal by target and method.
      device.MessageReceived += new MessageHandler(device_MessageReceived);

      // The queue is null after a previous StopScript, so it is rebuilt with the same sender and
      // description the constructor used.
      if (CommandQueue == null)
      {
        CommandQueue = new CommandQueue(new DeviceCommandSender(device.SendMessage));
        CommandQueue.Description = description;
      }

      // Any completed, expired or cancelled notification from the queue calls StopScript and ends
      // the whole run.
      CommandQueue.OnCommandCompleted += new CommandQueue.CommandQueueHandler(ScriptComplete);
      CommandQueue.OnCommandExpired += new CommandQueue.CommandQueueHandler(ScriptComplete);
      CommandQueue.OnCommandCancelled += new CommandQueue.CommandQueueHandler(ScriptComplete);
      script.ScriptProgress += new CommandScript.CommandProgressHandler(script_OnScriptProgress);

      CommandQueue.Start();
      CommandQueue.AddCommand(script);

      // The timer calls KillScript after KillThreshold unless StopScript removes it first.
      IXMETRA.Timer.Current.SetToFireAfter(KillScript, KillThreshold);
    }

    // client explicitly cancelled script or requested a full stop
    public void StopScript()
    {
      // StopScript dereferences script and CommandQueue, so it expects a running script. It clears
      // both, and StartScript recreates the queue for the next run.
      IXMETRA.Timer.Current.Remove(KillScript);
      script.FlushScript();
      script.ScriptProgress -= new CommandScript.CommandProgressHandler(script_OnScriptProgress);
      script = null;
      
      CommandQueue.OnCommandCompleted -= new CommandQueue.CommandQueueHandler(ScriptComplete);
      CommandQueue.OnCommandExpired -= new CommandQueue.CommandQueueHandler(ScriptComplete);
      CommandQueue.OnCommandCancelled -= new CommandQueue.CommandQueueHandler(ScriptComplete);
      CommandQueue.Stop();
      CommandQueue = null;

      device.MessageReceived -= new MessageHandler(device_MessageReceived);
      Log("Script stopped", "", EventType.Normal);
      FireEvent(evEndComm);

    }
    /// <summary>
    /// The delegate is copied to a local before the null check, so the invocation uses a single
    /// snapshot of the subscribers.
    /// </summary>
    protected void FireEvent(EventHandler handlerToFire)
    {
      EventHandler handler = handlerToFire;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }
   
    /// <summary>
    /// Logging is optional; when no Logger is set, every Log call returns without effect.
    /// </summary>
    protected void Log(string message, string details, EventType eventType)
    {
      if (Logger == null)
      {
        return;
      }
      Logger.Add(new EventReport(message, eventType, description, details));
    }

    void KillScript(object sender, EventArgs args)
    {
      Log("Killing script", "Kill threshold exceeded (" + KillThreshold + "s)", EventType.Error);
      StopScript();
    }
    void ScriptComplete(CommandQueue sender, IDeviceCommand command)
    {
      StopScript();
    }
    private void device_MessageReceived(IMessage message)
    {
      if (CommandQueue != null)
      CommandQueue.CheckResponse(message);
    }

    void script_OnScriptProgress(CommandScript script, IDeviceCommand command, CommandScript.ProgressState status)
    {
      // The count rises for every progress notification whatever its status, so failed commands
      // count as executed. For example, a three-command script logs "2 of 3" after two successes.
      executedCommandCount++;
      switch (status)
      {
        case CommandScript.ProgressState.Successful:  
          Log("Script progress", string.Format("{0} of {1}", executedCommandCount, originalCommandCount), EventType.Normal);
          break;
        case CommandScript.ProgressState.Failed: // normal - we ignore individual command failures 
          Log("Command expired", command.ToString(), EventType.Warning);
          break;
        case CommandScript.ProgressState.Fatal: // end the script
          Log("Command expired and stopped script", command.ToString(), EventType.Error);
          break;
      } 
      // local notification of progress
      {
        CommissioningProgressHandler handler = evScriptProgress;
        if (handler != null)
        {
          // Listeners receive the command's message, with true only for Successful; Failed and
          // Fatal both report false.
          handler(this, command.CommandMessage, status == CommandScript.ProgressState.Successful);
        }
      }

      // Fatal stops the script only after listeners have been notified, so the last progress event
      // comes before the completion event.
      if (status == CommandScript.ProgressState.Fatal) // end the script
      {
        StopScript();
      }
    }

  }
}
