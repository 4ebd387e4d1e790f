/*
 * Keeps a list of entries that pair imported legacy channels, RGB channels or props with props of
 * one preview. CopyFrom rebuilds the entries from another mapping, looking each mapped prop up
 * again by Id, and AddEntry appends one entry at a time. Update fills in entries that are unmapped
 * and not set manually, and drops system-made mappings whose prop has left the preview. Apply then
 * writes each mapped prop back onto the import channel objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenriVel.DotNetShared;
using ZenriVel.Preview;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Sequence {
    public class LegacyToPreviewMapping {
        readonly ILogger logger = Global.LogFactory.CreateLogger<LegacyToPreviewMapping>();
        /// <summary>
        /// Backing store for Mapping, changed only through AddEntry and CopyFrom.
        /// </summary>
        readonly List<LegacyMappingEntry> entries = new List<LegacyMappingEntry>();
        readonly PreviewClass preview;

        public LegacyToPreviewMapping(PreviewClass preview) {
            // Mapping wraps this same list rather than a copy, so entries added later show up in
            // it.
            Mapping = entries.AsReadOnly();
            // A null preview throws at once, since Update and CopyFrom resolve props through it.
            this.preview = preview ?? throw new ArgumentNullException(nameof(preview));
        }

        public PreviewClass Preview => preview;

        public ReadOnlyCollection<LegacyMappingEntry> Mapping { get; }

        /// <summary>
        /// Entries with a Prop source are skipped. A Channel or RGB entry mapped to beatChannelProp
        /// is flagged as the beat channel, and its Prop is left unassigned.
        /// </summary>
        public void Apply(PropClass beatChannelProp) {
            foreach (var entry in Mapping) {
                switch(entry.Source) {
                case LegacyMappingSource.Channel: {
                        if(entry.SourceObject is LegacySequenceUpgrader.ImportChannel importChannel) {
                            if(entry.PreviewProp == beatChannelProp) {
                                importChannel.IsBeatChannel = true;
                            } else {
                                importChannel.Prop = entry.PreviewProp;
                            }
                        }
                        break;
                    }
                case LegacyMappingSource.RGB: {
                        if(entry.SourceObject is LegacySequenceUpgrader.ImportRGB rgbChannel) {
                            if(entry.PreviewProp == beatChannelProp) {
                                rgbChannel.IsBeatChannel = true;
                            } else {
                                rgbChannel.Prop = entry.PreviewProp;
                            }
                        }
                        break;
                    }
                }
            }
        }

        public void Update() {
            // Built once per call; one channel string can list several props, which the fuzzy name
            // match below tells apart.
            Dictionary<string, LinkedList<PropClass>> previewChannels = Preview.GetPreviewChannels();
            var rallerexProps = Preview.MasterProps.Where(p => p.DeviceType == RALLEREXDeviceType.RALLEREX).ToArray();
            foreach(var mapEntry in Mapping) {
                if(mapEntry.PreviewProp != null && mapEntry.Creator == LegacyMappingCreator.BySystem && !Preview.Props.Contains(mapEntry.PreviewProp)) {
                    // Our mapped prop is no longer in our collection so clear it
                    mapEntry.ClearMapping();
                }
                // Unmapped manual entries are skipped as well, so Update never sets a system
                // mapping on a manually created entry.
                if(!mapEntry.IsMapped && mapEntry.Creator != LegacyMappingCreator.Manually) {
                    PropClass systemMapping = null;
                    switch(mapEntry.Source) {
                    case LegacyMappingSource.Channel: {
                            if(mapEntry.SourceObject is LegacySequenceUpgrader.ImportChannel importChannel) {
                                if(importChannel.LegacyChannel.PhysicalSettingsComplete && importChannel.ChannelString != null) {
                                    // A channel string missing from the lookup leaves
                                    // systemMapping null, and the entry stays unmapped.
                                    if(previewChannels.TryGetValue(importChannel.ChannelString, out var channels)) {
                                        if(channels.Count > 1) {
                                            // OrderBy is ascending and stable, so the prop with
                                            // the lowest FuzzyMatch value against the legacy name
                                            // wins, and a tie goes to the earlier prop in the
                                            // list.
                                            systemMapping = channels.OrderBy(c => TextUtils.FuzzyMatch(mapEntry.LegacyName, c.Name)).FirstOrDefault();
                                        } else {
                                            systemMapping = channels.FirstOrDefault();
                                        }
                                    }
                                } else {
                                    // Legacy file is bogus or unconnected so map by name only
                                    var names = rallerexProps.Where(p => p.Name.Equals(mapEntry.LegacyName, StringComparison.CurrentCultureIgnoreCase)).ToArray();
                                    // A name match is used only when exactly one RALLEREX prop has that
                                    // name; none or several leave the entry unmapped.
                                    if(names.Length == 1) {
                                        systemMapping = names[0];
                                    }
                                }
                            }
                            break;
                        }
                    case LegacyMappingSource.RGB: {
                            // For an RGB Channel we need to grab all the props for the R,G,B (if in a group they will be together)
                            // and them match that to the legacy name.  We'll take the one with the best score
                            // else we'll take the first one we have from the list.
                            if(mapEntry.SourceObject is LegacySequenceUpgrader.ImportRGB rgbChannel
                                && rgbChannel.PhysicalSettingsComplete
                                && rgbChannel.RedChannelString != null
                                && previewChannels.TryGetValue(rgbChannel.RedChannelString, out var rProps)
                                && rgbChannel.GreenChannelString != null
                                && previewChannels.TryGetValue(rgbChannel.GreenChannelString, out var gProps)
                                && rgbChannel.BlueChannelString != null
                                && previewChannels.TryGetValue(rgbChannel.BlueChannelString, out var bProps)) {
                                // The red, green and blue lists are pooled in that order. A prop
                                // listed under several colours appears more than once, but this
                                // cannot change which prop the stable ordering picks.
                                List<PropClass> props = new List<PropClass>();
                                props.AddRange(rProps);
                                props.AddRange(gProps);
                                props.AddRange(bProps);
                                if(props.Count > 1) {
                                    systemMapping = props.OrderBy(c => TextUtils.FuzzyMatch(mapEntry.LegacyName, c.Name)).FirstOrDefault();
                                } else {
                                    systemMapping = props.FirstOrDefault();
                                }
                            }
                            break;
                        }
                    case LegacyMappingSource.Prop: {
                            // For Rallerex/Dmx prop we'll use its id to lookup prop
                            if(mapEntry.SourceObject is PropClass propClass) {
                                // The match is by Id alone, not by name; if the lookup returns
                                // null the entry stays unmapped.
                                systemMapping = Preview.Props.FindById(propClass.Id);
                            }
                            break;
                        }
                    }
                    if(systemMapping is not null) {
                        // Tagging the mapping BySystem lets a later Update clear it if the prop
                        // leaves the preview.
                        mapEntry.MapToProp(systemMapping, LegacyMappingCreator.BySystem);
                    }
                }
            }
        }

        /// <summary>
        /// Fresh entry objects are built, so this mapping shares no entries with source.
        /// </summary>
        public void CopyFrom(LegacyToPreviewMapping source) {
            entries.Clear();
            foreach(var mapEntry in source.Mapping) {
                LegacyMappingEntry entry = new LegacyMappingEntry(mapEntry.SourceObject, mapEntry.LegacyName, mapEntry.Source, mapEntry.FirstChannel);
                if(mapEntry.PreviewProp is not null) {
                    // The prop is resolved by Id in this preview. The source entry's Creator is
                    // kept, so a manual mapping stays manual.
                    var prop = Preview.Props.FindById(mapEntry.PreviewProp.Id);
                    if(prop is not null) {
                        entry.MapToProp(prop, mapEntry.Creator);
                    } else {
                        // An Id not found here is logged, and the entry is still added, unmapped.
                        logger?.LogWarning("LegacyToPreviewMapping.CopyFrom: could not find matching entry for prop {0}", mapEntry.PropName);
                    }
                }
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Appends with no duplicate check.
        /// </summary>
        internal void AddEntry(LegacyMappingEntry entry) {
            entries.Add(entry);
        }
    }
}
