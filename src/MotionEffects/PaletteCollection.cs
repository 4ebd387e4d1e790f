/*
 * A shared collection of PaletteClass objects, persisted to a fixed XML file in the common data
 * folder. Save pauses an optional FileSystemWatcher, so the collection's own write raises no
 * change events, and then restores the watcher's previous setting.
 */
using System;
using ZenriVel.DotNetShared.NameIdCollection;
using ZenriVel.DotNetShared.OS.Interfaces;
using System.IO;
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;

namespace ZenriVel.Sequence.MotionEffects
{
    public sealed class PaletteCollection : SharedObjectCollection<PaletteClass>
    {
        internal PaletteCollection()
            : base(Global.LogFactory.CreateLogger(nameof(PaletteCollection)))
        {
            // Construction fails with ApplicationException if no CommonData folder is configured.
            var folder = Global.RALLEREXPath.GetDirectory(PathIds.CommonData) ?? throw new ApplicationException("No path for CommonData folder");
            FileName = Path.Combine(folder, "RALLEREXPalettes.xml");
        }

        /// <summary>
        /// Can be null; Save then skips pausing the watcher.
        /// </summary>
        public System.IO.FileSystemWatcher Watcher { get; set; }

        public void Save(RALLEREXResult result)
        {
            var watcher = Watcher;
            if (watcher != null)
            {
                var old = watcher.EnableRaisingEvents;
                // don't monitor any changes we just made
                watcher.EnableRaisingEvents = false;
                base.Save(result);
                watcher.EnableRaisingEvents = old;
            }
            else
            {
                base.Save(result);
            }
        }
    }
}
