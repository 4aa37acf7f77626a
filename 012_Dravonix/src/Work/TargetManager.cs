using System;
using System.Linq;
using IXMETRA;
using IXMETRA.Coord;

namespace Dravonix.Work
{
  /// <summary>
  /// Manages the positions of targets displayed or tested
  /// </summary>
  public class TargetManager : ITargetManager
  {
    /// <summary>
    /// A flag that is true if and only if a current position update has been area.
    /// </summary>
    private bool hasPosition;
    /// <summary>
    /// A collection of current Targets.
    /// </summary>
    private InterfaceArray<ITargetInfo, TargetInfo> iTargets;
    /// <summary>
    /// A collection of current Targets.
    /// </summary>
    private ArrayList<TargetInfo> targets;
    /// <summary>
    /// The FlatEarth projection used to convert the target geographic position to a local grid position.
    /// </summary>
    private FlatEarth flatEarth;
    /// <summary>
    /// A flag that is true if and only if an origin has been set for the FlatEarth projection.
    /// </summary>
    private bool originIsSet;
    /// <summary>
    /// The buffer length for elements in the target range bearing circular buffers, in seconds.
    /// </summary>
    private int rangeBearingBufferLength;
    /// <summary>
    /// The worker object providing the current time.
    /// </summary>
    private IWorker worker;

    /// <summary>
    /// Initializes a new instance of the <see cref="TargetManager"/> class.
    /// </summary>
    public TargetManager()
    {
      // The origin flag stays false until the first position update, so CreateTargetAt by range
      // and bearing returns null before then.
      originIsSet = false;
      targets = new ArrayList<TargetInfo>();
      // The interface array wraps the same list, so adding or removing targets is seen through the
      // indexer, Count and the enumerator.
      iTargets = new InterfaceArray<ITargetInfo, TargetInfo>(targets);
      flatEarth = new FlatEarth();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TargetManager"/> class with a worker.
    /// </summary>
    /// <param name="worker">The worker.</param>
    public TargetManager(IWorker worker) : this()
    {
      this.worker = worker;
      // Needs a non-null worker, since TargetsConfig is read here before any check.
      SetFromConfig(worker.TargetsConfig);
    }

    /// <summary>
    /// Sets target manager from target configuration.
    /// </summary>
    /// <param name="targetsConfig">The target configuration.</param>
    public void SetFromConfig(ITargetsConfig targetsConfig)
    {
      // Read before the targets are added or reset, so every one is updated with the new buffer
      // length.
      rangeBearingBufferLength = targetsConfig.RangeBearingBufferLength;
      //Remove targets not in the config
      for (int i = targets.Count - 1; i > -1; i--)
      {
        int id = targets[i].Ident;
        // A target is kept only if some configured target has the same Ident; with duplicate
        // idents in the config, the first match wins for updates below.
        if (targetsConfig.Targets.FirstOrDefault(t => t.Ident == id) == null)
        {
          targets.List.RemoveAt(i);
        }
      }

      //Update existing targets and add others
      foreach (ITargetConfig cfg in targetsConfig.Targets)
      {
        TargetInfo target = targets.FirstOrDefault(t => t.Ident == cfg.Ident);

        //If target is not immediately available, add the target and continue
        if (target == null)
        {
          target = new TargetInfo(cfg.Ident);
          target.Status = cfg.Status;
          target.Name = cfg.Name;
          target.Location = new Geog(new Latitude(SAngle.FromDegrees(cfg.Latitude)), new Longitude(SAngle.FromDegrees(cfg.Longitude)), 0);
          // AddTarget stores a new TargetInfo built from this one, so later changes to this local
          // do not reach the stored target.
          AddTarget(target);
          continue;
        }

        //Update target, including setting range bearing buffer length
        target.Status = cfg.Status;
        target.Name = cfg.Name;
        target.Location = new Geog(new Latitude(SAngle.FromDegrees(cfg.Latitude)), new Longitude(SAngle.FromDegrees(cfg.Longitude)), 0);
                // Config changes reset the range and bearing history, so old samples are never
                // mixed with a moved or renamed target.
                target.ResetRangeBearingBuffers();
      }

      // Does nothing until a position has been received, because UpdateTargets returns early
      // without one.
      UpdateTargets();
    }

    /// <summary>
    /// Calculates the extent of all enabled targets in the X and Y axis of the current grid.
    /// </summary>
    /// <param name="east">The difference between the max and min Easting in the current grid. In metres.</param>
    /// <param name="north">The difference between the max and min Northing in the current grid. In metres.</param>
    /// <param name="topLeft">The top left corner of the calculated extent, in the current grid.</param>
    /// <returns>An indication whether the calculation is successful.</returns>
    public bool CalculateTotalExtent(out double east, out double north, out Grid topLeft)
    {
      east = 0;
      north = 0;
      topLeft = new Grid();

      //Check for targets
      if (targets.Count < 1) { return false; }

      //Initialise grids used for calculation
      Grid minEast = new Grid();
      Grid maxEast = new Grid();
      Grid maxNorth = new Grid();
      Grid minNorth = new Grid();

      //Calculate grid location of target and store min and max grids
      Grid testLocation;
      for (int i = 0; i < targets.Count; i++)
      {
        // Disabled targets and targets that fail projection are skipped; if none qualify, the
        // result is all zeros but still true.
        if (targets[i].Status == TargetState.Enabled && CalculateTargetGrid(targets[i].Location, out testLocation))
        {
          // With else-if, a point that sets a new minimum is not also tested as a maximum; the
          // first target only ever fills one side on each axis.
          if (testLocation.East < minEast.East)
          {
            minEast = testLocation;
          }
          else if (testLocation.East > maxEast.East)
          {
            maxEast = testLocation;
          }
          if (testLocation.North < minNorth.North)
          {
            minNorth = testLocation;
          }
          else if (testLocation.North > maxNorth.North)
          {
            maxNorth = testLocation;
          }
        }
      }

      //Calculate extents and set topLeft grid
      east = maxEast.East - minEast.East;
      north = maxNorth.North - minNorth.North;
      // Top left is the west-most easting paired with the north-most northing, for example min
      // east -50 and max north 120 give (-50, 120).
      topLeft = new Grid(minEast.East, maxNorth.North);
      return true;
    }

    /// <summary>
    /// Updates the current position.
    /// </summary>
    /// <param name="currentPosition">The current position.</param>
    public void UpdatePosition(Geog currentPosition)
    {
      //Ignore if position is unchanged
      if (flatEarth.Origin.IsTheSameAs(currentPosition)) { return; }

      //Set flag, update FlatEarth projection origin, Update all target positions, firing if necessary
      hasPosition = true;
      // The projection is centred on the antenna position, so grid coordinates are local offsets
      // from the current fix.
      flatEarth.SetOrigin(currentPosition);
      originIsSet = true;
      UpdateTargets();
    }

    /// <summary>
    /// Updates the position.
    /// </summary>
    /// <param name="currentLatitude">The current latitude.</param>
    /// <param name="currentLongitude">The current longitude.</param>
    public void UpdatePosition(SLatitude currentLatitude, SLongitude currentLongitude)
    {
      Geog current = new Geog(new Latitude(currentLatitude.AsAngle), new Longitude(currentLongitude.AsAngle), 0);
      this.UpdatePosition(current);
    }

    /// <summary>
    /// Updates all targets.
    /// </summary>
    private void UpdateTargets()
    {
      //Check if position is available
      if (!hasPosition) { return; }

      //Update all current targets
      foreach (TargetInfo target in targets)
      {
        UpdateTargetForPosition(target);
      }
    }

    /// <summary>
    /// Updates the target information for the current position and heading.
    /// </summary>
    /// <param name="target">The target.</param>
    private void UpdateTargetForPosition(TargetInfo target)
    {
      //Create grid position and delta
      Grid position = new Grid();
      // Read again for each target, so it follows the current heading and vessel reference point.
      Grid.Delta delta = TargetManager.GetCurrentGridDelta(worker);

      //Convert and add offset, calculate horizontal distance and heading, set target values
      if (flatEarth.GeogToGrid(target.Location, position))
      {
        //If the reference point is centre, add the offset
        if (delta != null)
        {
          position.Add(delta);
        }
        // Range and bearing are measured from the grid origin, which is the projection origin
        // after the reference offset is applied.
        double range = Grid.Origin.HorizontalDistanceTo(position);
        Heading bearing = Grid.Origin.HeadingTo(position);
        target.UpdateRangeBearing(range, bearing, rangeBearingBufferLength);
      }
    }

    /// <summary>
    /// Gets the current reference position.
    /// </summary>
    /// <returns>The current reference position.</returns>
    public Geog GetCurrentRefPosition()
    {
      //Create grid position, delta and local geog
      Grid position = new Grid();
      Grid.Delta delta = TargetManager.GetCurrentGridDelta(worker);

      //Invert the offset and add
      delta = delta.Reverse();
      position.Add(delta);
      Geog locGeog = new Geog();
      // The result of the conversion is not checked, so a failed conversion returns the default
      // Geog.
      flatEarth.GridToGeog(position, locGeog);
      return locGeog;
    }

    /// <summary>
    /// Gets the current difference between the reference point and the antenna.
    /// </summary>
    /// <param name="worker">The worker object.</param>
    /// <returns>A grid delta from the antenna to reference.</returns>
    public static Grid.Delta GetCurrentGridDelta(IWorker worker)
    {
      //Create default grid delta
      Grid.Delta delta = new Grid.Delta();

      //Check if worker object is set
      if (worker != null)
      {
        //Check if Targets config is available
        ITargetsConfig config = worker.TargetsConfig;
        if (config != null)
        {
          //Check if reference of vessel is centre. If so calculate offset
          if (config.VesselRefPoint == VesselRefPoint.Centre)
          {
            // The antenna offset, given right and forward of the vessel, is rotated by the current
            // heading into east and north.
            delta = new Grid.Delta(new Offset(config.AntOffsetRight, config.AntOffsetForward, 0), worker.Heading);
          }
        }
      }
      return delta;
    }

    /// <summary>
    /// Adds a target.
    /// </summary>
    /// <param name="target">The target to add</param>
    public void AddTarget(ITargetInfo target)
    {
      targets.Add(new TargetInfo(target));
    }

    /// <summary>
    /// Removes a target by the given identifier.
    /// </summary>
    /// <param name="ident">The identifier of the target to remove.</param>
    public void RemoveTarget(int ident)
    {
      //Find target
      TargetInfo target = targets.FirstOrDefault(t => t.Ident == ident);
      if (target != null)
      {
        //Remove if found
        targets.List.Remove(target);
      }
    }

    /// <summary>
    /// Updates the target information for the target.
    /// </summary>
    /// <param name="target">The target.</param>
    public void UpdateTargetInfo(ITargetInfo target)
    {
      TargetInfo existing = targets.FirstOrDefault(t => t.Ident == target.Ident);
      if (existing != null)
      {
        existing.Copy(target);
      }
    }

    /// <summary>
    /// Creates a target at location.
    /// </summary>
    /// <param name="ident">The identifier.</param>
    /// <param name="location">The location.</param>
    public TargetInfo CreateTargetAt(int ident, Geog location)
    {
      TargetInfo target = new TargetInfo(ident);
      target.Location = location.Clone();
      Grid position = new Grid();
      if (flatEarth.GeogToGrid(target.Location, position))
      {
        //Add offset from antenna to ref
        Grid.Delta delta = TargetManager.GetCurrentGridDelta(worker);
        position.Add(delta);
        double range = Grid.Origin.HorizontalDistanceTo(position);
        Heading bearing = Grid.Origin.HeadingTo(position);
        target.UpdateRangeBearing(range, bearing, rangeBearingBufferLength);
      }
      return target;
    }

    /// <summary>
    /// Creates a new target at specified range and bearing.
    /// </summary>
    /// <param name="ident">The identifier.</param>
    /// <param name="range">The range.</param>
    /// <param name="bearing">The bearing.</param>
    public TargetInfo CreateTargetAt(int ident, double range, Heading bearing)
    {
      TargetInfo target = new TargetInfo(ident);
      target.UpdateRangeBearing(range, bearing, rangeBearingBufferLength);
      // A zero range gives no usable bearing, so the target is placed at the reference position
      // instead.
      if (range == 0)
      {
        target.Location = GetCurrentRefPosition();
        return target;
      }

      //Create local grid coordinates for target
      double east = bearing.Sin * range;
      double north = bearing.Cos * range;

      //Set position if origin of local grid is set
      if (originIsSet)
      {
        //Create local grid position and subtract offset
        Grid position = new Grid(east, north);
        Grid.Delta offset = TargetManager.GetCurrentGridDelta(worker);
        offset.DEast = -offset.DEast;
        offset.DNorth = -offset.DNorth;
        position.Add(offset);

        //Convert to geog and change target
        Geog location = new Geog();
        if (flatEarth.GridToGeog(position, location))
        {
          target.Location = location;
        }
        else
        {
          return null;
        }
      }
      else
      {
        // Null means no position has been received, so there is no origin to place the target
        // against.
        return null;
      }
      return target;
    }

    /// <summary>
    /// Calculates the grid target position.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <param name="position">The position in grid coordinates.</param>
    /// <returns>An indication whether the calculation is successful</returns>
    public bool CalculateTargetGrid(Geog location, out Grid position)
    {
      position = new Grid();
      if (flatEarth.GeogToGrid(location, position))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Gets the active target.
    /// </summary>
    /// <value>The active target.</value>
    public ITargetInfo ActiveTarget
    {
      get
      {
        // Returns the first enabled target in list order, or null if none are enabled.
        return targets.FirstOrDefault(t => t.Status == TargetState.Enabled);
      }
    }

    #region IArray<ITargetInfo> Members
    /// <summary>
    /// Gets <see cref="ITargetInfo"/> at the specified index.
    /// </summary>
    /// <value><see cref="ITargetInfo"/></value>
    public ITargetInfo this[int index]
    {
      get
      {
        return iTargets[index];
      }
    }

    /// <summary>
    /// Gets the number of target.
    /// </summary>
    /// <value>The number of target.</value>
    public int Count
    {
      get
      {
        return iTargets.Count;
      }
    }
    #endregion

    #region IEnumerable<ITargetInfo> Members
    /// <summary>
    /// Returns an enumerator that iterates through the collection of targets.
    /// </summary>
    /// <returns>
    /// An enumerator that can be used to iterate through the collection.
    /// </returns>
    public System.Collections.Generic.IEnumerator<ITargetInfo> GetEnumerator()
    {
      return iTargets.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
    /// </returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
    #endregion
  }
}
