namespace Lorlerix.LD6.Infrastructure
{
    /// <summary>
    /// Marks a view of the LD6 user interface.
    /// </summary>
    public interface IView
    {
    }
}
