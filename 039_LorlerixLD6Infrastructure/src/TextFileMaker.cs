/*
 * Reads a template once, then on each call replaces every {{key}} placeholder with its value and
 * writes the UTF-8 result to a stream, returning the byte count.
 */
namespace Lorlerix.LD6.Infrastructure
{
  using System.Collections.Generic;
  using System.IO;
  using System.Text;

  public class TextFileMaker
  {
    private string fileContents;

    public TextFileMaker(StreamReader templateReader)
    {
      this.fileContents = templateReader.ReadToEnd();
    }

    public int GenerateFile(Dictionary<string, string> substitutions, Stream output)
    {
      // Make the substitutions
      string fileContents = this.fileContents;
      foreach (KeyValuePair<string, string> substitution in substitutions)
      {
        string placeholder = "{{" + substitution.Key + "}}";
        // Replacements run in dictionary order, so a value containing another key's placeholder
        // may be replaced by a later pass.
        fileContents = fileContents.Replace(placeholder, substitution.Value);
      }
      // Convert to bytes
      byte[] bytes = Encoding.UTF8.GetBytes(fileContents);

      // Write to the stream.
      output.Write(bytes, 0, bytes.Length);
      // Counts bytes, not characters, so "é" adds two.
      return bytes.Length;
    }
  }
}
