/*
 * Passes controller events on to Page.Registry.OnDataEvent, but only for beams found in TheBeams.
 * Cycle repeats the current-channel event, while the base class handles every event first.
 */
using System.Runtime;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.Work
{
public class LBandController : StdLBandController
{
  public LBandController(int threadID,ILBandSettings settings,IFileSettings fileSettings,int id)
  : base(threadID,settings,fileSettings,id)
  {
  }

  public override void Cycle()
  {
    base.Cycle();
    // While no current beam is set, the current-channel event is raised again on every cycle, as
    // long as its channel names a known beam.
    if (CurrentBeam == null && CurrentChannel != null && TheBeams.BeamExists(CurrentChannel.Channel))
      Page.Registry.OnDataEvent(CurrentChannel);
  }

  public override void OnCurrentBeam(ILBandCurrentChannel currentChannel)
  {
    base.OnCurrentBeam(currentChannel);
    if (currentChannel == null) return;
    if (!TheBeams.BeamExists(currentChannel.Channel)) return;
    Page.Registry.OnDataEvent(currentChannel);
  }

  public override void OnBeam(ILBandBeamInfo beamInfo)
  {
    base.OnBeam(beamInfo);
    // Beams are matched by name. A null or empty name raises nothing, and a match raises the event
    // once.
    string beamName=beamInfo.Name;
    if (!string.IsNullOrEmpty(beamName))
      for (int i=0; i<TheBeams.Count; i++)
      {
        Beam beam=TheBeams[i];
        if (beam.Name != beamName)
          continue;
        Page.Registry.OnDataEvent(beamInfo);
        break;
      }
  }

  public override void OnStationUpdate(ILBandStationAccess stationAccess)
  {
    base.OnStationUpdate(stationAccess);
    Page.Registry.OnDataEvent(stationAccess);
  }

  public override void OnStationUpdate(ILBandStationList stationList)
  {
    base.OnStationUpdate(stationList);
    Page.Registry.OnDataEvent(stationList);
  }

  /// <summary>
  /// Exposes the base class's full beam and station lists under these names.
  /// </summary>
  public BeamList DPXBeams
  {
    get {return AllBeams; }
  }
  public StationList DPXStations
  {
    get{ return AllStations; }
  }
}
}
