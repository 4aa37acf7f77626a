/*
 * Parses a comma-separated subscription string into an enabled flag and a set of integer message
 * types. A message is decoded only when its Description contains "LorlerixSubscription" and its
 * Content is not null. Both the constructor and Decode(ILBandMessage) hand the content text to
 * Decode(string). Decode(string) clears the type list and fills it again on each call. For
 * example, "X,E,T5,T12" gives IsEnabled true and types 5 and 12.
 */
using System;
using System.Linq;

namespace Dravonix.LBandDecoder
{
    public class LorlerixSubscriptionMessage
    {
        private bool isValid;
        private bool? isEnabled;
        private IXMETRA.ArrayList<int> messageTypes;

        /// <summary>
        /// Starts out invalid, with no enabled flag and no types, so a null or unmatched message
        /// leaves the object empty.
        /// </summary>
        public LorlerixSubscriptionMessage(ILBandMessage message)
        {
            isValid = false;
            isEnabled = null;
            messageTypes = new IXMETRA.ArrayList<int>();

            if (message != null)
            {
                String type = message.Description;
                if (type.Contains("LorlerixSubscription"))
                {
                    if (message.Content != null)
                    {
                        string content = message.Content.DirectString();
                        Decode(content);
                    }
                }
            }
        }

        public void Decode(ILBandMessage message)
        {
            if (message != null)
            {
                String type = message.Description;
                if (type.Contains("LorlerixSubscription"))
                {
                    if (message.Content != null)
                    {
                        string content = message.Content.DirectString();
                        Decode(content);
                    }
                }
            }
        }

        /// <summary>
        /// Field 1 sets the enabled flag, and any other field that starts with T adds a type. If
        /// there is no field 1, the enabled flag keeps its value from the last decode.
        /// </summary>
        public void Decode(string content)
        {
            // The list is cleared before the try block, so a failed decode still leaves it empty.
            messageTypes.Clear();

            try
            {
                string[] tokens = content.Split(',');
                int tokenCount = tokens.Length;
                for (int idx = 0; idx < tokenCount; idx++)
                {
                    string token = tokens[idx];

                    // A token of only spaces passes this check and is trimmed to an empty string
                    // below, which matches no case.
                    if (String.IsNullOrEmpty(token)) continue;

                    string val = tokens[idx].ToUpper().Trim();

                    // Only the first letter counts, so "ENABLED" or "E" set true and "DIS" sets
                    // false. Any other text clears the flag back to unknown.
                    if (idx == 1)
                    {
                        if (val.StartsWith("E"))
                        {
                            isEnabled = true;
                        }
                        else if (val.StartsWith("D"))
                        {
                            isEnabled = false;
                        }
                        else
                        {
                            isEnabled = null;
                        }
                    }
                    else
                    {
                        if (val.StartsWith("T"))
                        {
                            // TrimStart removes every leading T, so "TT7" parses as 7. A token
                            // such as "TX" fails TryParse and is skipped.
                            val = val.TrimStart('T');
                            int type;
                            if (Int32.TryParse(val, out type))
                            {
                                messageTypes.Add(type);
                            }
                        }
                    }
                }

                isValid = true;
            }
            catch (Exception)
            {
                isValid = false;
            }
        }

        public bool HasMessageType(int type)
        {
            return messageTypes.Contains(type);
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }
        }

        public bool HasIsEnabled
        {
            get
            {
                return isEnabled != null;
            }
        }

        /// <summary>
        /// Reads false when no flag was decoded, so check HasIsEnabled to tell "disabled" from
        /// "unknown".
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (!isEnabled.HasValue) return false;
                return isEnabled.Value;
            }
        }

        public IXMETRA.IArray<int> MessageTypes
        {
            get
            {
                return messageTypes;
            }
        }
    }
}
