/*
 * Tracks the most recent double passed to Update and the value before it, and records whether the
 * latest call changed the value.
 */
namespace Dravonix.Model
{
  public class AnimationValueChecker
  {
    #region Fields
    private double latestValue;
    private double previousValue;
    private bool hasChanged;

    #endregion

    #region Constructor
    public AnimationValueChecker()
    {
      this.hasChanged = false;
    }
    #endregion

    #region Properties
    #region Properties
    
    public bool HasChanged
    {
      get { return this.hasChanged; }
    }

    public double Latest
    {
      get { return this.latestValue; }
    }

    public double Previous
    {
      get { return this.previousValue; }
    }
    #endregion

    #endregion

    #region Public Methods
    /// <summary>
    /// Uses exact equality. Starting from 0, Update(5) sets HasChanged with Previous 0 and Latest
    /// 5, while a repeat Update(5) clears HasChanged and leaves Previous at 0.
    /// </summary>
    public void Update(double value)
    {
      if (value == this.latestValue)
      {
        this.hasChanged = false;
        return;
      }

      this.hasChanged = true;
      this.previousValue = this.latestValue;
      this.latestValue = value;
    }
    #endregion
  }
}
