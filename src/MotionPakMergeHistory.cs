/*
 * Records one MotionPak merge as a name, a date and an app version, stored as one XML element with
 * matching attributes.
 */
using System;
using System.Reflection;
using System.Xml;

namespace ZenriVel.Sequence {
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class MotionPakMergeHistory {
        public const string XmlTag = "MotionPak";

        public MotionPakMergeHistory(string name, DateTime mergeDate, string appVersion) {
            Name = name;
            MergeDate = mergeDate;
            AppVersion = appVersion;
        }

        public string Name { get; }
        public DateTime MergeDate { get; }
        public string AppVersion { get; }

        public static MotionPakMergeHistory ReadXML(System.Xml.XmlReader xmlReader) {
            var name = xmlReader.GetAttribute("name") ?? string.Empty;
            string date = xmlReader.GetAttribute("date");
            string version = xmlReader.GetAttribute("version");
            // A missing or unparsable date becomes DateTime.MinValue. RoundtripKind pairs with the
            // "o" format used in WriteXML.
            if (!DateTime.TryParse(date, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var mergeDate)) {
                mergeDate = DateTime.MinValue;
            }
            return new MotionPakMergeHistory(name, mergeDate, version);
        }

        public void WriteXML(System.Xml.XmlWriter xmlWriter) {
            xmlWriter.WriteStartElement(XmlTag);
            xmlWriter.WriteAttributeString("name", Name);
            xmlWriter.WriteAttributeString("date", MergeDate.ToString("o"));
            // A null version is written as empty text, so reading it back gives an empty string.
            xmlWriter.WriteAttributeString("version", AppVersion ?? string.Empty);
            xmlWriter.WriteEndElement();
        }
    }
}
