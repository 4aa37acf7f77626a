using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Lorlerix.Utils
{
    /// <summary>
    /// A list of regular expressions, each with a text; FindMatches gives the texts of every
    /// expression that matches, in the order they were added.
    /// </summary>
    public class RegexMatcher
    {
        private readonly List<KeyValuePair<Regex, string>> entries = new List<KeyValuePair<Regex, string>>();

        public List<string> FindMatches(string input)
        {
            List<string> found = new List<string>();
            foreach (KeyValuePair<Regex, string> entry in entries)
            {
                if (entry.Key.IsMatch(input))
                    found.Add(entry.Value);
            }
            return found;
        }

        internal void Clear()
        {
            entries.Clear();
        }

        internal void Add(string pattern, string text)
        {
            entries.Add(new KeyValuePair<Regex, string>(new Regex(pattern), text));
        }
    }

    /// <summary>
    /// Fills a RegexMatcher from XML in which every element with a "regex" attribute is one entry
    /// and its text the value, e.g.
    /// &lt;Hints&gt;&lt;Hint regex="^GNSS.*__No data__"&gt;Check the antenna cable.&lt;/Hint&gt;&lt;/Hints&gt;.
    /// Loading replaces what the matcher held; the stream is left open.
    /// </summary>
    public class RegexMatcherLoader
    {
        private readonly RegexMatcher matcher;

        public RegexMatcherLoader(RegexMatcher matcher)
        {
            this.matcher = matcher;
        }

        public void Load(Stream input)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(input);
            matcher.Clear();
            foreach (XmlElement element in doc.SelectNodes("//*[@regex]"))
                matcher.Add(element.GetAttribute("regex"), element.InnerText.Trim());
        }
    }
}
