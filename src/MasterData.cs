/*
 * Runs the sequence library's one-time startup load through a process-wide singleton. The load
 * reads network preferences from the registry if they have not been read, loads dimming curves
 * from the effect directory, loads shape plug-ins, then loads preview plug-ins, then takes the
 * effect collection's init error. Every stage after the shape plug-ins runs only while no error
 * text is recorded. The first error, or a caught exception's message, stays in
 * MasterDataLoadError. ReloadPreviewsIfChangedAsync refreshes previews only while that error is
 * empty.
 */
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ZenriVel.Sequence
{
    public class MasterData
    {
        private readonly ILogger log = LogUtils.Instance.LogFactory?.CreateLogger<MasterData>();

        /// <summary>
        /// Set after the first LoadAsync attempt whether it succeeded or failed, so later calls
        /// return without loading again.
        /// </summary>
        private bool masterDataLoaded;
        private static readonly MasterData theInstance = new MasterData();
        private string plugInLoadError;

        public static MasterData Instance => theInstance;

        static MasterData() { }

        public MasterData() { 
        }

        public string MasterDataLoadError
        {
            get => plugInLoadError;
            private set => plugInLoadError = value;
        }

        public async Task LoadAsync( IProgress<int> progress, CancellationToken cancellationToken)
        {
            if (!masterDataLoaded)
            {
                try
                {
                    log?.LogInformation("Loading CrossPlatform sequence library.");

                    // Read our network prefs.
                    if (!NetworkPreferences.Instance.RegistryHasBeenRead)
                        NetworkPreferences.Instance.ReadRegistry();

                    // Load our dimming curves
                    DimmingCurveCollection.Instance.LoadCurves(RALLEREXPath.Instance.GetDirectory(PathIds.Effect));

                    // Load & initialize shape plug-ins
                    MasterDataLoadError = Preview.ShapeCollection.LoadShapePlugins();

                    // Load & initialize preview plug-ins
                    if (string.IsNullOrEmpty(MasterDataLoadError))
                    {
                        MasterDataLoadError = await Preview.PreviewCollection.Instance.LoadAsync(progress, cancellationToken);
                    }

                    if (string.IsNullOrEmpty(MasterDataLoadError))
                    {
                        // Adopted only when the earlier stages left no error, so a shape or
                        // preview error is never overwritten here.
                        MasterDataLoadError = Sequence.MotionEffects.EffectCollection.Instance.InitError;
                    }
                }
                catch (Exception e)
                {
                    log?.LogError("Exception during LoadMasterData(): " + e);
                    // Replaces any error text a stage had already stored with the exception's
                    // message.
                    MasterDataLoadError = "Error during LoadMasterData()" + e.Message;
                }

                // Just do it once
                masterDataLoaded = true;

                Trace.Flush();
            }
        }

        // Reinitializes previews if they have changed.
        public async Task ReloadPreviewsIfChangedAsync(IProgress<int> progress, CancellationToken cancellationToken)
        {
            // Once any load error is recorded, reloads are skipped so that error is kept.
            if (string.IsNullOrEmpty(MasterDataLoadError))
                MasterDataLoadError = await Preview.PreviewCollection.Instance.ReloadIfChangedAsync(progress, cancellationToken);
        }
    }
}
