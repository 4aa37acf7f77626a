using System.Text;

namespace Lorlerix.API.Device
{
    /// <summary>
    /// A message whose content is the ASCII bytes of a text.
    /// </summary>
    public class AsciiMessage : StdMessage
    {
        public AsciiMessage(string description, string text)
            : base(description, Encoding.ASCII.GetBytes(text ?? ""))
        {
        }

        public string Text
        {
            get { return Content.DirectString(); }
        }
    }
}
