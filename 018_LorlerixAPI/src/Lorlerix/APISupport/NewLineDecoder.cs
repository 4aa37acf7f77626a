/*
 * Accumulates bytes or chars and returns each completed line, newline included, once '\n' arrives.
 */
using System.Text;

namespace Lorlerix.APISupport
{
	class NewLineDecoder
	{
		public string Add(byte b)
		{
			// Each byte maps directly to one char.
			return Add((char)b);
		} // 

		public string Add(char b)
		{
			builder.Append(b);
			if (builder[builder.Length - 1] != '\n') 
				return null;			
			string message = builder.ToString();
			builder.Length = 0;
			return message;
		} // 

		StringBuilder builder = new StringBuilder();
	} // 

} // 
