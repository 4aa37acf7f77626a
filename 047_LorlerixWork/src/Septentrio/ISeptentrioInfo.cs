/*
 * Something that fills itself from a Message and returns a bool.
 */
using IXMETRA;

using Lorlerix.API;

namespace Lorlerix.Work.Septentrio
{
	public interface ISeptentrioInfo
	{
		bool SetFrom(Message message);
	}
}
