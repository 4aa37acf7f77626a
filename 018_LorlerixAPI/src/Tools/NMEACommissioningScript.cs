/*
 * Builds a CommandScript from XML whose root element is script and whose command children each
 * give a message to send and an expected response. Each command's timeout and minimum interval, in
 * milliseconds, come from its own attributes, or from the root's attributes when absent, or from
 * 0.
 */
using Lorlerix.API.Tools.Commands;
using System.Xml;
using System.IO;
using Lorlerix.API.Device;
using System;

namespace Lorlerix.API.Tools
{
  public class NMEACommissioningScript
  {
    public NMEACommissioningScript()
    {
    }

    public CommandScript LoadFromXML(string inputPath)
    {
      // The file stream opened here is closed when this method returns.
      using (Stream input = File.OpenRead(inputPath))
      {
        return LoadFromXML(input);
      }
    }

    public CommandScript LoadFromXML(Stream input)
    {
      CommandScript retVal = new CommandScript();

      XmlDocument document = new XmlDocument();
      // A null resolver stops the XML loader from fetching external entities or DTDs.
      document.XmlResolver = null;
      document.Load(input);
      XmlElement root = document.DocumentElement;

      if (root.Name != "script")
      {
        throw new XmlException("root element was " + root.Name + ", not 'script'");
      }

      int defaultTimeout = Numeric(root, "timeout", 0);
      int defaultMinInterval = Numeric(root, "mininterval", 0);

      foreach (XmlNode node in root.ChildNodes)
      {
        if (node.NodeType != XmlNodeType.Element || node.Name != "command")
        {
          continue;
        }

        string msg = "";
        // The response defaults to .* when a command has no response element. A command with no
        // message element sends an empty string, and a repeated element overwrites the earlier
        // one.
        string rspString = ".*";

        foreach (XmlNode child in node.ChildNodes)
        {
          if (child.Name == "message")
          {
            msg = child.InnerText.Trim();
          }
          else if (child.Name == "response")
          {
            rspString = child.InnerText.Trim();
          }
        }

        int timeout = Numeric(node, "timeout", defaultTimeout);
        int minInterval = Numeric(node, "mininterval", defaultMinInterval);
        bool failCommand = false;
        XmlAttribute failNode = node.Attributes["fail"];
        if (failNode != null)
        {
          // The value is lower-cased first, so "True" and "TRUE" also set the fail flag; any other
          // value leaves it false.
          failCommand = failNode.Value.ToLower() == "true";
        }

        TimeSpan commandTimeout = TimeSpan.FromMilliseconds(timeout);
        StdDeviceCommand cmd = new StdDeviceCommand(msg, rspString, commandTimeout);

        
        // A command with a positive minimum interval is wrapped in MinimumIntervalCommand; zero or
        // a negative value adds the plain command.
        if (minInterval > 0)
        {
          TimeSpan minCommandInterval = TimeSpan.FromMilliseconds(minInterval);
          retVal.AddCommand(new MinimumIntervalCommand(minCommandInterval, cmd), failCommand);
        }
        else
        {
          retVal.AddCommand(cmd, failCommand);
        }
      }

      return retVal;
    }

    int Numeric(XmlNode node, string attrName, int theDefault)
    {
      int retVal = theDefault;

      XmlAttribute valAttrib = node.Attributes[attrName];
      if (valAttrib != null)
      {
        try
        {
          // A value that fails to parse leaves the default in place. For example, timeout="abc" on
          // a command under a root with timeout="500" gives 500.
          retVal = int.Parse(valAttrib.Value);
        }
        catch
        {
          // a parse failed - its been defaulted already, no action to take
        }
      }
      return retVal;
    }
  }
}
