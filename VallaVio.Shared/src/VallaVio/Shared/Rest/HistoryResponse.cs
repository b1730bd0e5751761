/*
 * Turns a version-history XML element into a list of VersionInfo entries, one per child element in
 * document order, and exposes that list read-only. Each entry reads number and date from its child
 * elements and takes desc and branch only when present. ToString summarizes the count and the
 * version numbers.
 */
using VallaVio.NanoXml;
using System;
using System.Collections.Generic;
using System.Text;

namespace VallaVio.Shared.Rest
{
    public class HistoryResponse
    {
        public class VersionInfo
        {
            private Version version;
            private DateTime releaseDate;
            private string description;
            private string branch;

            internal VersionInfo(NanoXmlElement el)
            {
                version = new Version(el.GetElement("number").Value);
                // desc and branch are optional; when absent, these fields stay null.
                el.GetValueIfExists("desc", ref description);
                el.GetValueIfExists("branch", ref branch);
                // The date must match the pattern exactly or ParseExact throws. AssumeUniversal
                // reads it as UTC, and the result is converted to local time.
                releaseDate = DateTime.ParseExact(el.GetElement("date").Value,
                    "yyyy-MM-dd H:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AssumeUniversal);
            }

            public Version Version { get { return version; } }
            public DateTime ReleaseDate { get { return releaseDate; } }
            public string Description { get { return description; } }
            public string Branch { get { return branch; } }
        }

        private List<VersionInfo> history = new List<VersionInfo>();

        public HistoryResponse(NanoXmlElement root)
        {
            foreach (NanoXmlElement el in root.ChildElements)
                history.Add(new VersionInfo(el));
        }

        public IReadOnlyList<VersionInfo> History { get { return history; } }

        public override string ToString()
        {
            // Example: versions 1.0 and 1.1 give "Versions (2): 1.0, 1.1"; an empty history gives
            // "Versions (0): ".
            var   sb = new StringBuilder("Versions (").Append(history.Count).Append("): ");

            bool first = true;
            foreach (var v in history)
            {
                if (!first)
                    sb.Append(", ");
                sb.Append(v.Version);
                first = false;
            }

            return sb.ToString();
        }
    }
}
