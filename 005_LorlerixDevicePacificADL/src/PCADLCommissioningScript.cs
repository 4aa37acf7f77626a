/*
 * Turns an XML command script into a list of device commands ready to send. The root element must
 * be "script". Each "command" child is looked up in CommandCode by its name attribute, its child
 * elements become payload bytes, a checksum is appended, and the command is wrapped in a
 * SendDelayCommand carrying pre- and post-delays. When the script yields at least one command, a
 * PROGRAM command and the built-in read-back script are appended after it. That read-back script
 * goes through the same parser, so it gets the same defaults.
 */
namespace Lorlerix.Device.PacificADL
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using IXMETRA.IO;
    using Lorlerix.API.Device;

    public class PCADLCommissioningScript
    {
        public PCADLCommissioningScript()
        {
        }

        /// <summary>
        /// Opens the file and hands the stream to the stream overload; the stream is closed when
        /// this method returns.
        /// </summary>
        public List<IDeviceCommand> LoadFromXML(string inputPath)
        {
            // The stream is disposed when the nested call returns or throws, so the returned list
            // never holds the open file.
            using (Stream input = File.OpenRead(inputPath))
            {
                return this.LoadFromXML(input);
            }
        }

        public List<IDeviceCommand> LoadFromXML(Stream input)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch any external DTD or entity that the input
            // refers to.
            doc.XmlResolver = null;
            doc.Load(input);

            var commands = new List<IDeviceCommand>();
            this.ParseDoc(doc, commands);

            // An empty script, or one where every command was malformed, returns an empty list
            // without PROGRAM or the read-back queries.
            if (commands.Count > 0)
            {
                // PROGRAM is added as is, with no SendDelayCommand wrapper. It sits between the
                // scripted commands and the read-back queries.
                commands.Add(PCADLCode.PROGRAM);

                doc = new XmlDocument();
                // The embedded script has no timeout or delay attributes, so its commands get a
                // 30000 ms expiry, no predelay and a 1000 ms postdelay.
                doc.LoadXml(PCADLCommissioningScript.refreshCommands);
                this.ParseDoc(doc, commands);
            }

            return commands;
        }

        private void ParseDoc(XmlDocument doc, List<IDeviceCommand> commands)
        {
            XmlElement asElement = doc.DocumentElement;

            // A wrong root element throws out of LoadFromXML. Errors inside a single command are
            // caught further down instead.
            if (asElement.Name != "script")
            {
                throw new XmlException("root element was " + asElement.Name + ", not 'script'");
            }
            // This script-wide timeout, 30000 ms unless the root gives a parsable one, applies to
            // every command that has no timeout of its own.
            int timeout = this.Numeric(asElement, "timeout", 30000);

            foreach (XmlNode node in asElement.ChildNodes)
            {
                // Text, comments and elements other than "command" are skipped without notice.
                if (node.NodeType != XmlNodeType.Element || node.Name != "command")
                {
                    continue;
                }

                XmlAttribute nameAttribute = node.Attributes["name"];
                if (nameAttribute == null)
                {
                    // A command with no name attribute is skipped without a trace message, unlike
                    // an unknown name.
                    continue;
                }

                try
                {
                    // The name is upper-cased first, so name='getfec' and name='GETFEC' both give
                    // GETFEC. A name that is not in the enum throws, and the catch below drops the
                    // command.
                    CommandCode commandCode = (CommandCode)Enum.Parse(typeof(CommandCode), nameAttribute.Value.ToUpper());
                    PCADLCommand devCommand = new PCADLCommand(commandCode);

                    int? nodeTimeout = this.Numeric(node, "timeout");
                    // Falls back to the script-wide timeout. For example, no timeout on the
                    // command and timeout='5000' on the root gives an ExpiryAge of 5000 ms.
                    nodeTimeout = (nodeTimeout == null) ? timeout : nodeTimeout;
                    if (nodeTimeout != null)
                    {
                        devCommand.ExpiryAge = TimeSpan.FromMilliseconds(nodeTimeout.Value);
                    }

                    //
                    //  Loop through each command parameter
                    //
                    foreach (XmlNode parameterNode in node.ChildNodes)
                    {
                        if (parameterNode.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        // Parameters are appended in document order, so the order of the child
                        // elements fixes the byte layout of the payload.
                        this.AddValueFromNode(devCommand, parameterNode);
                    }

                    //
                    //  Add command checksum
                    //
                    devCommand.AddChecksum();

                    //
                    //  Add command with delays
                    //
                    int preDelayMilliseconds = this.Numeric(node, "predelay", 0);
                    // Unless the attributes say otherwise, each command is sent with no predelay
                    // and is followed by a 1000 ms postdelay.
                    int postDelayMilliseconds = this.Numeric(node, "postdelay", 1000);
                    SendDelayCommand delayCommand = new SendDelayCommand(
                        TimeSpan.FromMilliseconds(preDelayMilliseconds),
                        TimeSpan.FromMilliseconds(postDelayMilliseconds),
                        devCommand
                        );
                    // The command is added only after every step has succeeded, so a failure never
                    // leaves a half-built command in the list.
                    commands.Add(delayCommand);
                }
                catch (Exception ex)
                {
                    // Any failure in one command is traced and that command dropped. The remaining
                    // commands in the script are still parsed.
                    System.Diagnostics.Trace.WriteLine("Malformed command: " + ex.Message);
                    // thou shall not fail
                }
            }
        }

        /// <summary>
        /// The element name picks the width and radix: b, s and i are decimal; hb, hs and hi are
        /// hexadecimal; str appends the text's bytes. Other element names add nothing. A value out
        /// of range, such as &lt;b&gt;256&lt;/b&gt;, throws, and the caller then drops the whole
        /// command.
        /// </summary>
        private void AddValueFromNode(PCADLCommand command, XmlNode parameter)
        {
            string parameterName = parameter.Name;
            string parameterValue = parameter.InnerText;

            switch (parameterName)
            {

            case "b":
                byte singleByte = Convert.ToByte(parameterValue);
                command.AddBytes(singleByte);
                break;

            case "s":
                short singleShort = Convert.ToInt16(parameterValue);
                command.AddShorts(singleShort);
                break;

            case "i":
                int singleInt = Convert.ToInt32(parameterValue);
                command.AddInts(singleInt);
                break;

            case "hb":
                byte singleByteHex = Convert.ToByte(parameterValue, 16);
                command.AddBytes(singleByteHex);
                break;

            case "hs":
                // Base-16 conversion reads the digits as a two's-complement pattern, so
                // <hs>FFFF</hs> gives -1 instead of overflowing.
                short singleShortHex = Convert.ToInt16(parameterValue, 16);
                command.AddShorts(singleShortHex);
                break;

            case "hi":
                int singleIntHex = Convert.ToInt32(parameterValue, 16);
                command.AddInts(singleIntHex);
                break;


            case "str":
                Bytes parameterValueBytes = new Bytes();
                // The text goes through Bytes.Add and only its Data is appended. No length or
                // terminator is added here.
                parameterValueBytes.Add(parameterValue);
                command.AddBytes(parameterValueBytes.Data);
                break;

            default:
                break;
            }
        }

        /// <summary>
        /// Returns the numeric value of the node's attribute called attrName, or null if the attribute
        /// is not present, or is not a parsable integer.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        private int? Numeric(System.Xml.XmlNode node, string attrName)
        {
            int? result = null;
            try
            {
                XmlAttribute attr = node.Attributes[attrName];
                // A missing attribute leaves null. A value int.Parse rejects, such as 'abc' or one
                // beyond int range, throws and is turned into null below.
                result = (attr == null) ? result : int.Parse(attr.Value);
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns the numeric value of the node's attribute called attrName, or the default given if the attribute
        /// is not present, or is not a parsable integer.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        private int Numeric(System.Xml.XmlNode node, string attrName, int theDefault)
        {
            // For example, timeout='abc' on the root yields null here, so the 30000 default is
            // used.
            int? val = this.Numeric(node, attrName);
            if (val == null)
            {
                return theDefault;
            }

            return val.Value;
        }

        /// <summary>
        /// The read-back queries run after PROGRAM: six parameterless GET commands, then
        /// GETRXFREQBYCHNUM with byte arguments 1 through 16, then GETCHAN.
        /// </summary>
        private static string refreshCommands =
            @"<?xml version='1.0' encoding='utf-8'?>
<script>
<command name='GETSQLCH'/>
<command name='GETFEC'/>
<command name='GETMOD'/>
<command name='GETPROT'/>
<command name='GETCHSP'/>
<command name='GETLINK'/>
<command name='GETRXFREQBYCHNUM'>
<b>1</b>
</command>
<command name='GETRXFREQBYCHNUM'>
<b>2</b>
</command>
<command name='GETRXFREQBYCHNUM'>
<b>3</b>
</command>
<command name='GETRXFREQBYCHNUM'>
<b>4</b>
</command><command name='GETRXFREQBYCHNUM'><b>5</b></command><command name='GETRXFREQBYCHNUM'><b>6</b></command><command name='GETRXFREQBYCHNUM'><b>7</b></command><command name='GETRXFREQBYCHNUM'><b>8</b></command><command name='GETRXFREQBYCHNUM'><b>9</b></command><command name='GETRXFREQBYCHNUM'><b>10</b></command><command name='GETRXFREQBYCHNUM'><b>11</b></command><command name='GETRXFREQBYCHNUM'><b>12</b></command><command name='GETRXFREQBYCHNUM'><b>13</b></command><command name='GETRXFREQBYCHNUM'><b>14</b></command><command name='GETRXFREQBYCHNUM'><b>15</b></command><command name='GETRXFREQBYCHNUM'><b>16</b></command><command name='GETCHAN'/></script>";
    }
}
