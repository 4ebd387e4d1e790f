using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZenriVel.DotNetShared;

namespace ZenriVel.Sequence {

    /// <summary>
    /// Used to map Ids from an incoming MotionPak to an existing XLights instance
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("D4424295-434E-4A98-9028-1AD4AB389D70"), ProgId("WellaVex.MergeMap.1"), ComVisible(true)]
    public class MotionPakMergeMap {
        /// <summary>
        /// Keyed by base prop id; adding the same base id again overwrites the earlier MotionPak
        /// id.
        /// </summary>
        internal Dictionary<string, string> MapDictionary { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets total number of mapping entries
        /// </summary>
        public int Count => MapDictionary.Count;

        /// <summary>
        /// Clears all the mapping entries
        /// </summary>
        public void ClearMap() => MapDictionary.Clear();

        /// <summary>
        /// Adds a prop mapping entry based upon prop IDs
        /// </summary>
        /// <param name="basePropId">Id of prop in the basePropCollection</param>
        /// <param name="motionPakPropId">Prop id in the MotionPak</param>
        public void AddMapEntry(string basePropId, string motionPakPropId) {
            MapDictionary[basePropId] = motionPakPropId;
        }

        /// <summary>
        /// Gets Id from incoming mergefile based upon local id
        /// </summary>
        /// <param name="basePropId">Id of prop in the base collection</param>
        /// <returns>Id for the same prop in the merge collection</returns>
        public string GetMotionPakId(string basePropId) => !string.IsNullOrEmpty(basePropId) && MapDictionary.TryGetValue(basePropId, out string motionPakId) ? motionPakId : null;
    }

    public class MotionPakProp {

        /// <summary>
        /// Stores the info for each one of the props in a MotionPak
        /// </summary>
        /// <param name="publishedNetwork">Network of the prop in the MotionPak</param>
        /// <param name="publishedUnitId">UnitId of the prop in the MotionPak</param>
        /// <param name="suggestedNetwork">Suggested (possible) Network of mating XLights Prop</param>
        /// <param name="suggestedUnitId">Suggested (possible) unitId of mating XLights prop</param>
        /// <param name="description">Description of the the Motion Pak Unit</param>
        public MotionPakProp(int publishedNetwork, int publishedUnitId, int suggestedNetwork, int suggestedUnitId, string description) {
            PublishedNetwork = publishedNetwork;
            PublishedUnitId = publishedUnitId;
            SuggestedNetwork = suggestedNetwork;
            SuggestedUnitId = suggestedUnitId;
            Description = description;
        }

        /// <summary>
        /// Network of the prop in the MotionPak
        /// </summary>
        public int PublishedNetwork { get; private set; }

        /// <summary>
        /// UnitId of the prop in the MotionPak
        /// </summary>
        public int PublishedUnitId { get; private set; }

        /// <summary>
        /// Suggested (possible) Network of mating XLights Prop
        /// </summary>
        public int SuggestedNetwork { get; private set; }

        /// <summary>
        /// Suggested (possible) unitId of mating XLights prop
        /// </summary>
        public int SuggestedUnitId { get; private set; }

        /// <summary>
        /// Description of the the Motion Pak Unit
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Returns textual description of prop for user info
        /// </summary>
        /// <returns>User description</returns>
        public override string ToString() => Description;
    }


    /// <summary>
    /// Holds the info for a Store entry from the XMotionPakStoreEntry
    /// </summary>
    public class MotionPakStoreInfo {
        public string PreviewFile { get; private set; }
        public string Name { get; private set; } = string.Empty;
        public string Tag { get; private set; }
        public string Description { get; private set; }
        public string[] PartTags { get; private set; }
        public MotionPakProp[] Props { get; private set; }

        /// <summary>
        /// Reads the header attributes, then scans every following element to the end of the reader
        /// for PropPart and MPID children.
        /// </summary>
        internal void ReadXmlEntry(System.Xml.XmlReader reader) {
            reader.MoveToContent();
            PreviewFile = reader.GetAttribute("previewFile");
            Tag = reader.GetAttribute("mptag");
            Name = reader.GetAttribute("propName") ?? string.Empty;
            Description = reader.GetAttribute("propDescription");
            List<string> parts = new List<string>();
            List<MotionPakProp> props = new List<MotionPakProp>();
            while (reader.Read()) {
                if (reader.IsStartElement()) {
                    switch (reader.Name) {
                    case "PropPart": {
                            string partId = reader.GetAttribute("partid");
                            if (!string.IsNullOrEmpty(partId)) {
                                parts.Add(partId);
                            }
                            break;
                        }
                    case "MPID": {
                            //MPN | MPID | SNI | SUID
                            string publishedN = reader.GetAttribute("MPN");
                            string publishedU = reader.GetAttribute("MPID");
                            string suggestedN = reader.GetAttribute("SNI");
                            string suggestedU = reader.GetAttribute("SUID");
                            string uDescription = reader.GetAttribute("unitDescription");
                            if (!string.IsNullOrEmpty(publishedN) && !string.IsNullOrEmpty(publishedU) && !string.IsNullOrEmpty(suggestedN) && !string.IsNullOrEmpty(suggestedU) && !string.IsNullOrEmpty(uDescription)) {
                                // Unit ids are hex; Convert.ToInt32 throws on a malformed value
                                // instead of skipping the entry.
                                int sUnitId = Convert.ToInt32(suggestedU, 16);
                                int pUnitId = Convert.ToInt32(publishedU, 16);
                                // An MPID is kept only when both networks fall within the
                                // configured RALLEREX network count and both unit ids are in 1..240;
                                // otherwise it is silently dropped.
                                if (int.TryParse(publishedN, out var pN)
                                    && int.TryParse(suggestedN, out var sN)
                                    && pN < NetworkPreferences.Instance.TotalRallerexNetworks && pN >= 0
                                    && sN < NetworkPreferences.Instance.TotalRallerexNetworks && sN >= 0
                                    && sUnitId <= 240 && sUnitId >= 1
                                    && pUnitId <= 240 && pUnitId >= 1) {
                                    props.Add(new MotionPakProp(pN, pUnitId, sN, sUnitId, uDescription));
                                }
                            }
                            break;
                        }
                    }
                }
            }
            PartTags = parts.ToArray();
            Props = props.ToArray();
        }
    }
}
