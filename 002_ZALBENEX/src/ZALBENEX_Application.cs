using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using ZALBENEX.AutodeskUtility;
using ZALBENEX.Factories;
using ZALBENEX.Irrigation;
using Exception = System.Exception;

namespace ZALBENEX
{
    /// <summary>
    /// The plug-in's start class: the host creates it and calls Initialize once when ZALBENEX.dll
    /// is loaded, and Terminate when it shuts down. It also holds the catalogues, the data paths,
    /// the licence flag and the error reporting shared by every command.
    /// </summary>
    public class ZALBENEX_Application : IExtensionApplication
    {
        #region Licence
        /// <summary>
        /// True only after a successful activation check (set by the activation form). It starts
        /// false and nothing else sets it, so the licensed commands stay closed until then.
        /// </summary>
        public static bool isGenuine = false;
        #endregion Licence

        #region Data Paths
        /// <summary>
        /// The Data folder beside ZALBENEX.dll, without a trailing separator; callers append
        /// @"\file" names to it.
        /// </summary>
        public static string DataPath { get; } = DefaultDataPath();

        /// <summary>
        /// Full path of the template drawing the styles, settings and blocks are read from.
        /// </summary>
        public static string TemplateDWTPath { get; } = DataPath + ZALBENEX_Strings.TemplatePath;

        /// <summary>
        /// Full path of the custom drawing that is read before the template.
        /// </summary>
        public static string CustomDWGPath { get; } = DataPath + ZALBENEX_Strings.CustomDWGPath;

        /// <summary>
        /// The log file HandleError and CaptureErrorQuietly append to.
        /// </summary>
        public static string LogFilePath => Path.Combine(Path.GetTempPath(), "ZALBENEX.log");
        #endregion Data Paths

        #region Catalogues
        /// <summary>
        /// Pipe catalogue, keyed by pipe ID; empty when no pipe catalogue is found.
        /// </summary>
        public static Dictionary<int, PipeDefinition> ImperialPipes { get; private set; } = new Dictionary<int, PipeDefinition>();

        /// <summary>
        /// Metric pipe catalogue. No metric catalogue ships (IrrigationProject.IsMetric is always
        /// false), so it stays empty.
        /// </summary>
        public static Dictionary<int, PipeDefinition> MetricPipes { get; private set; } = new Dictionary<int, PipeDefinition>();

        /// <summary>
        /// Sprinkler catalogue, keyed by sprinkler ID; empty when no sprinkler catalogue is found.
        /// </summary>
        public static Dictionary<string, SprinklerDefinition> ImperialSprinklers { get; private set; } = new Dictionary<string, SprinklerDefinition>();

        /// <summary>
        /// Valve catalogue, keyed by upper-case block name; empty when no valve catalogue is found.
        /// </summary>
        public static Dictionary<string, ValveDefinition> ImperialValves { get; private set; } = new Dictionary<string, ValveDefinition>();

        /// <summary>
        /// Metric valve catalogue; stays empty like MetricPipes.
        /// </summary>
        public static Dictionary<string, ValveDefinition> MetricValves { get; private set; } = new Dictionary<string, ValveDefinition>();

        /// <summary>
        /// Every catalogue sprinkler the plug-in knows of.
        /// </summary>
        public static Dictionary<string, SprinklerDefinition> AllSprinklers()
        {
            return ImperialSprinklers;
        }
        #endregion Catalogues

        private static bool _contextMenuAttached;
        private static bool _ribbonCreated;

        #region IExtensionApplication
        /// <summary>
        /// Loads the catalogues and hooks the plug-in into the host. Each duty
        /// runs on its own, so a failing one is reported and the others still run.
        /// </summary>
        public void Initialize()
        {
            RunDuty(LoadCatalogues);

            // isGenuine is left false on purpose: only a successful activation may set it.

            DocumentCollection documents = Application.DocumentManager;
            RunDuty(() => documents.DocumentCreated += OnDocumentOpened);
            RunDuty(() => documents.DocumentBecameCurrent += OnDocumentOpened);
            RunDuty(() => documents.DocumentCreated += PreloadStyles);

            RunDuty(CreateRibbon);
            RunDuty(AttachContextMenu);
            RunDuty(() => Styles.InitStyles(null, null));
            RunDuty(CopyValveCatalogue);
            RunDuty(CreateToolPalette);
        }

        /// <summary>
        /// Detaches what Initialize hooked and closes the palettes it made.
        /// </summary>
        public void Terminate()
        {
            DocumentCollection documents = Application.DocumentManager;
            RunDuty(() => documents.DocumentCreated -= OnDocumentOpened, false);
            RunDuty(() => documents.DocumentBecameCurrent -= OnDocumentOpened, false);
            RunDuty(() => documents.DocumentCreated -= PreloadStyles, false);
            RunDuty(DetachToolPalette, false);
        }
        #endregion IExtensionApplication

        #region Error Handling
        /// <summary>
        /// Shows the error on the command line and writes it to the log.
        /// </summary>
        public static void HandleError(Exception ex)
        {
            if (ex == null) return;

            WriteLog("ERROR", ex);
            try
            {
                Active.WriteMessage(string.Format("\nZALBENEX error: {0} (details in {1})", ex.Message, LogFilePath));
            }
            catch (Exception)
            {
                // Reporting must never throw back into the command that failed.
            }
        }

        /// <summary>
        /// Writes the error to the log without telling the user.
        /// </summary>
        public static void CaptureErrorQuietly(Exception ex)
        {
            if (ex == null) return;

            WriteLog("QUIET", ex);
        }

        private static void WriteLog(string kind, Exception ex)
        {
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, kind, ex);
            Trace.WriteLine(entry);
            try
            {
                File.AppendAllText(LogFilePath, entry + Environment.NewLine);
            }
            catch (Exception)
            {
                // An unwritable temp folder leaves the trace output only.
            }
        }

        /// <summary>
        /// Runs one start-up or shut-down duty and reports its failure instead of passing it on.
        /// </summary>
        private static void RunDuty(Action duty, bool showError = true)
        {
            try
            {
                duty();
            }
            catch (Exception ex)
            {
                if (showError)
                    HandleError(ex);
                else
                    CaptureErrorQuietly(ex);
            }
        }
        #endregion Error Handling

        #region Start-up Duties
        private static string DefaultDataPath()
        {
            string assemblyFolder = Path.GetDirectoryName(typeof(ZALBENEX_Application).Assembly.Location);
            return Path.Combine(assemblyFolder, "Data");
        }

        /// <summary>
        /// Reads the pipe, sprinkler and valve catalogues (.tsv files) from the Data folder. A
        /// missing folder leaves the catalogues empty; reading the valves also stores them in the
        /// active drawing, if one is open.
        /// </summary>
        private static void LoadCatalogues()
        {
            if (!Directory.Exists(DataPath))
            {
                CaptureErrorQuietly(new DirectoryNotFoundException("No catalogue folder: " + DataPath));
                return;
            }

            RunDuty(() => ImperialPipes = PipeFactory.BuildPipeDictionary(DataPath) ?? new Dictionary<int, PipeDefinition>());
            RunDuty(() => ImperialSprinklers = SprinklerFactory.BuildSprinklerDictionary(DataPath) ?? new Dictionary<string, SprinklerDefinition>());
            RunDuty(() => ImperialValves = ValveFactory.ReadTSVFile(DataPath) ?? new Dictionary<string, ValveDefinition>());
        }

        /// <summary>
        /// Builds the irrigation tab once the host's ribbon exists; until then it is tried again
        /// each time a drawing opens.
        /// </summary>
        private static void CreateRibbon()
        {
            if (_ribbonCreated) return;

            Bricscad.Windows.RibbonControl ribbon = Bricscad.Windows.ComponentManager.Ribbon;
            if (ribbon == null) return;

            new Ribbon.RibbonFactory(ribbon).CreateIrrigationRibbon();
            _ribbonCreated = true;
        }

        /// <summary>
        /// Every call of RightClickMenu.Attach adds another menu extension, so it runs once.
        /// </summary>
        private static void AttachContextMenu()
        {
            if (_contextMenuAttached) return;

            RightClickMenu.Attach();
            _contextMenuAttached = true;
        }

        /// <summary>
        /// Writes the catalogue valves that the active drawing lacks into its ZALBENEX_VALVES
        /// dictionary, which is where the valve palette and the valve lookups read them from.
        /// Valves already in the drawing are left as they are.
        /// </summary>
        private static void CopyValveCatalogue()
        {
            if (Active.Document == null) return;

            Dictionary<string, ValveDefinition> catalogue = ValveFactory.ProjectValves();
            if (catalogue.Count == 0) return;

            Dictionary<string, ValveDefinition> drawingValves = ValveFactory.DWGValves();
            foreach (KeyValuePair<string, ValveDefinition> valve in catalogue)
            {
                if (!drawingValves.ContainsKey(valve.Key))
                    Active.AddXrecordToNamedDictionary(ZALBENEX_Strings.VALVE_DICTIONARY, valve.Key, valve.Value.XRecordData());
            }
        }

        /// <summary>
        /// Makes the tool palette and its controls, which the drawing commands use unchecked. It
        /// needs an open drawing, so with none it waits for the first one.
        /// </summary>
        private static void CreateToolPalette()
        {
            if (Active.Document == null || ZALBENEX_Palettes.ToolPaletteSet != null) return;

            ZALBENEX_Palettes.UpdateSprinklerList();
        }

        /// <summary>
        /// Brings each drawing that opens or becomes current up to date with the plug-in.
        /// </summary>
        private static void OnDocumentOpened(object sender, DocumentCollectionEventArgs e)
        {
            RunDuty(CopyValveCatalogue, false);
            RunDuty(CreateRibbon);
            RunDuty(CreateToolPalette);
        }

        /// <summary>
        /// Preloads the text and mleader styles into each new drawing; a failure is reported and
        /// does not reach the host's other handlers.
        /// </summary>
        private static void PreloadStyles(object sender, DocumentCollectionEventArgs e)
        {
            RunDuty(() => Styles.InitStyles(sender, e));
        }
        #endregion Start-up Duties

        #region Shut-down Duties
        /// <summary>
        /// Detaches the palette's document handler (hooked when the palette was made) and closes
        /// the palette sets.
        /// </summary>
        private static void DetachToolPalette()
        {
            MethodInfo toolSync = typeof(ZALBENEX_Palettes).GetMethod("IrrigationToolSync", BindingFlags.NonPublic | BindingFlags.Static);
            if (toolSync != null)
            {
                var handler = (DocumentCollectionEventHandler)Delegate.CreateDelegate(typeof(DocumentCollectionEventHandler), toolSync);
                Application.DocumentManager.DocumentBecameCurrent -= handler;
            }

            foreach (Bricscad.Windows.PaletteSet paletteSet in new[] { ZALBENEX_Palettes.ToolPaletteSet, ZALBENEX_Palettes.PropertyPaletteSet, ZALBENEX_Palettes.MainlineAnalysisPaletteSet })
            {
                paletteSet?.Dispose();
            }
            ZALBENEX_Palettes.ToolPaletteSet = null;
            ZALBENEX_Palettes.PropertyPaletteSet = null;
            ZALBENEX_Palettes.MainlineAnalysisPaletteSet = null;
        }
        #endregion Shut-down Duties
    }
}
