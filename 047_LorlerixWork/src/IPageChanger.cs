/*
 * Lets a page ask for another page to be shown; ObjectEvent passes a single untyped object.
 */
namespace Lorlerix.Work
{
	public interface IPageChanger
	{
		void ChangePageTo(Page page);
    }

	public delegate void ObjectEvent(object data);
}
