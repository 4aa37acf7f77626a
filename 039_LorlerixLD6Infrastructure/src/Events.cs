/*
 * Declares Events, a public class with no members.
 */
namespace Lorlerix.LD6.Infrastructure
{
    public class Events
    {
    }

}
