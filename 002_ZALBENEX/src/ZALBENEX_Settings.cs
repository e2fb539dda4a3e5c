/*
 * Stores plugin settings per drawing as single-value Xrecords in a named dictionary of the active
 * drawing, and exposes each one as a typed static property with a built-in default. String, double
 * and bool getters look in the drawing first, then under the HKCU registry key, then use the
 * default. Whatever they find is written back into the drawing, so later reads in that drawing
 * find it there. Int getters instead fall back to the same dictionary in the custom DWG and then
 * in the template DWT, and they do not store the result. SaveControlSetting and ReadControlSetting
 * map WinForms controls to settings through each control's Tag, which holds the setting key.
 */
using ZALBENEX.AutoCAD_Extensions;
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace ZALBENEX
{
    /// <summary>
    /// Per-drawing settings kept as Xrecords in the "ZALBENEX_SETTINGS" named dictionary of the active
    /// drawing. Getters fall back to other sources when a key is absent, and setters write to the
    /// active drawing only.
    /// </summary>
    public static class ZALBENEX_Settings
    {
        /// <summary>
        /// Registry key read when a string, double or bool setting is missing from the drawing, and
        /// written by the setters only when regSave is true; it sits under HKEY_CURRENT_USER, so
        /// its values are per Windows user.
        /// </summary>
        public const string REG_KEY = @"HKEY_CURRENT_USER\SOFTWARE\ZALBENEX";
        /// <summary>
        /// Name of the named dictionary that holds one Xrecord per setting key;
        /// ReadSettingValueFromSideDbNod looks up the same name in side databases.
        /// </summary>
        private const string ZALBENEX_SETTINGS = "ZALBENEX_SETTINGS";

        /// <summary>
        /// Colour indices (ACI) that the jigs give their temporary graphics.
        /// </summary>
        public enum Colors
        {
            Red = 1,
            Green = 3,
            White = 7
        }

        /// <summary>
        /// Prefix built into the layer-name defaults below at read time. SaveControlSetting adds it
        /// to LayerName entries and ReadControlSetting cuts it off by length, so changing it also
        /// changes how stored layer names appear in forms.
        /// </summary>
        public static string IrrigationLayerPrefix
        {
            // Read through GetStringSetting, so the first read in a drawing copies the registry
            // value or "03284-" into that drawing.
            get { return GetStringSetting("IrrigationLayerPrefix", "03284-"); }
            set { SetStringSetting("IrrigationLayerPrefix", value); }
        }

        public static string ControllerLayerName
        {
            // The default is built from the current prefix, e.g. "03284-" + "Controller" gives
            // "03284-Controller". Because GetStringSetting stores the default on first read, a
            // later prefix change does not alter a key already read in this drawing.
            get { return GetStringSetting("ControllerLayerName", IrrigationLayerPrefix + "Controller"); }
            set { SetStringSetting("ControllerLayerName", value); }
        }

        public static short ControllerLayerColor
        {
            // ACI index kept as an int setting and narrowed to short. Int settings skip the
            // registry and fall back to the custom DWG and then the template, so the default 3 is
            // used only when neither file holds the key.
            get { return (short)GetIntSetting("ControllerLayerColor", 3); }
            // SetIntSetting treats a sideDb equal to Active.Database as no side database, so the
            // int setters here write only the active drawing.
            set { SetIntSetting("ControllerLayerColor", value, Active.Database); }
        }

        public static string LayoutLayerName
        {
            get { return GetStringSetting("LayoutLayerName", IrrigationLayerPrefix + "Layout"); }
            set { SetStringSetting("LayoutLayerName", value); }
        }

        public static short LayoutLayerColor
        {
            get { return (short)GetIntSetting("LayoutLayerColor", 7); }
            set { SetIntSetting("LayoutLayerColor", value, Active.Database); }
        }

        public static string LateralLayerName
        {
            get { return GetStringSetting("LateralLayerName", IrrigationLayerPrefix + "Lateral Pipe"); }
            set { SetStringSetting("LateralLayerName", value); }
        }

        public static short LateralColor
        {
            get { return (short)GetIntSetting("LateralColor", 3); }
            set { SetIntSetting("LateralColor", value, Active.Database); }
        }

        public static string SleeveLayerName
        {
            get { return GetStringSetting("SleeveLayerName", IrrigationLayerPrefix + "Sleeve"); }
            set { SetStringSetting("SleeveLayerName", value); }
        }

        public static short SleeveLayerColor
        {
            get { return (short)GetIntSetting("SleeveLayerColor", 8); }
            set { SetIntSetting("SleeveLayerColor", value, Active.Database); }
        }

        public static int SleevePipe
        {
            // Resolved through GetIntSetting's file chain; the stored text must parse as an
            // integer or int.Parse throws.
            get { return GetIntSetting("SleevePipe", 9); }
            set { SetIntSetting("SleevePipe", value, Active.Database); }
        }

        public static double SleeveWidth
        {
            // Double settings fall back to the registry before the default 0.125, and registry
            // text is parsed with the current culture.
            get { return GetDoubleSetting("SleeveWidth", 0.125); }
            set { SetDoubleSetting("SleeveWidth", value); }
        }

        public static double MaxLatVelocity
        {
            get { return GetDoubleSetting("MaxLatVelocity", 5.00); }
            set { SetDoubleSetting("MaxLatVelocity", value); }
        }

        public static double MaxPressureDrop
        {
            get { return GetDoubleSetting("MaxPressureDrop", 10); }
            set { SetDoubleSetting("MaxPressureDrop", value); }
        }

        public static string ValveLayerName
        {
            get { return GetStringSetting("ValveLayerName", IrrigationLayerPrefix + "Valve"); }
            set { SetStringSetting("ValveLayerName", value); }
        }

        public static short ValveLayerColor
        {
            get { return (short)GetIntSetting("ValveLayerColor", 30); }
            set { SetIntSetting("ValveLayerColor", value, Active.Database); }
        }

        public static int LateralPipe
        {
            get { return GetIntSetting("LateralPipe", 3); }
            set { SetIntSetting("LateralPipe", value, Active.Database); }
        }

        public static double LateralWidth
        {
            get { return GetDoubleSetting("LateralWidth", 0); }
            set { SetDoubleSetting("LateralWidth", value); }
        }

        public static string MainLineLayerName
        {
            get { return GetStringSetting("MainLineLayerName", IrrigationLayerPrefix + "Mainline"); }
            set { SetStringSetting("MainLineLayerName", value); }
        }

        public static short MainLineColor
        {
            get { return (short)GetIntSetting("MainLineColor", 1); }
            set { SetIntSetting("MainLineColor", value, Active.Database); }
        }

        public static double MainlineWidth
        {
            get { return GetDoubleSetting("MainlineWidth", 0.025); }
            set { SetDoubleSetting("MainlineWidth", value); }
        }

        public static string PolyDripLayerName
        {
            get { return GetStringSetting("PolyDripLayerName", IrrigationLayerPrefix + "Poly Drip"); }
            set { SetStringSetting("PolyDripLayerName", value); }
        }

        public static short PolyDripColor
        {
            get { return (short)GetIntSetting("PolyDripColor", 50); }
            set { SetIntSetting("PolyDripColor", value, Active.Database); }
        }

        public static double PolyDripWidth
        {
            get { return GetDoubleSetting("PolyDripWidth", 0); }
            set { SetDoubleSetting("PolyDripWidth", value); }
        }

        public static int PolyDripPipe
        {
            get { return GetIntSetting("PolyDripPipe", 74); }
            set { SetIntSetting("PolyDripPipe", value, Active.Database); }
        }

        public static int ShrubDripPipe
        {
            get { return GetIntSetting("ShrubDripPipe", 1); }
            set { SetIntSetting("ShrubDripPipe", value, Active.Database); }
        }

        public static string ShrubDripLayerName
        {
            get { return GetStringSetting("ShrubDripLayerName", IrrigationLayerPrefix + "Shrub Drip"); }
            set { SetStringSetting("ShrubDripLayerName", value); }
        }

        public static short ShrubDripColor
        {
            get { return (short)GetIntSetting("ShrubDripColor", 50); }
            set { SetIntSetting("ShrubDripColor", value, Active.Database); }
        }

        public static double ShrubDripWidth
        {
            get { return GetDoubleSetting("ShrubDripWidth", 0); }
            set { SetDoubleSetting("ShrubDripWidth", value); }
        }

        public static int TreeDripPipe
        {
            get { return GetIntSetting("TreeDripPipe", 1); }
            set { SetIntSetting("TreeDripPipe", value, Active.Database); }
        }

        public static string TreeDripLayerName
        {
            get { return GetStringSetting("TreeDripLayerName", IrrigationLayerPrefix + "Tree Drip"); }
            set { SetStringSetting("TreeDripLayerName", value); }
        }

        public static short TreeDripColor
        {
            get { return (short)GetIntSetting("TreeDripColor", 50); }
            set { SetIntSetting("TreeDripColor", value, Active.Database); }
        }

        public static double TreeDripWidth
        {
            get { return GetDoubleSetting("TreeDripWidth", 0); }
            set { SetDoubleSetting("TreeDripWidth", value); }
        }

        public static short MainLabelColor
        {
            get { return (short)GetIntSetting("MainLabelColor", 1); }
            set { SetIntSetting("MainLabelColor", value, Active.Database); }
        }

        public static short LatLabelColor
        {
            get { return (short)GetIntSetting("LatLabelColor", 3); }
            set { SetIntSetting("LatLabelColor", value, Active.Database); }
        }

        public static int ColorPipesBy
        {
            get { return (short)GetIntSetting("ColorPipesBy", 0); }
            set { SetIntSetting("ColorPipesBy", value, Active.Database); }
        }

        public static int MainLinePipe
        {
            get { return GetIntSetting("MainLinePipe", 7); }
            set { SetIntSetting("MainLinePipe", value, Active.Database); }
        }

        public static double MainLineWidth
        {
            get { return GetDoubleSetting("MainLineWidth", 0.025); }
            set { SetDoubleSetting("MainLineWidth", value); }
        }

        public static double ValveFlow1
        {
            get { return GetDoubleSetting("ValveFlow1", 25); }
            set { SetDoubleSetting("ValveFlow1", value); }
        }

        public static double ValveFlow15
        {
            get { return GetDoubleSetting("ValveFlow15", 50); }
            set { SetDoubleSetting("ValveFlow15", value); }
        }

        public static double ValveFlow2
        {
            get { return GetDoubleSetting("ValveFlow2", 85); }
            set { SetDoubleSetting("ValveFlow2", value); }
        }

        public static double DesignatorSize
        {
            get { return GetDoubleSetting("DesignatorSize", 0.6); }
            set { SetDoubleSetting("DesignatorSize", value); }
        }

        public static double PaintRadius
        {
            get { return GetDoubleSetting("PaintRadius", 4); }
            set { SetDoubleSetting("PaintRadius", value); }
        }

        public static double LatLabelHeight
        {
            get { return GetDoubleSetting("LatLabelHeight", 0.1); }
            set { SetDoubleSetting("LatLabelHeight", value); }
        }

        public static string LatLabelLayer
        {
            // The key is LatLabelLayerName, not the property name. Because it contains
            // "LayerName", a control tagged with it has the prefix stripped on read and added on
            // save.
            get { return GetStringSetting("LatLabelLayerName", IrrigationLayerPrefix + "Lateral Size"); }
            set { SetStringSetting("LatLabelLayerName", value); }
        }

        public static string HydraulicPropertyLayer
        {
            // This key and FlowArrowLayer's key lack "LayerName", so controls tagged with them
            // show and save the full name, prefix included.
            get { return GetStringSetting("HydraulicPropertyLayer", IrrigationLayerPrefix + "Hydraulic Properties"); }
            set { SetStringSetting("HydraulicPropertyLayer", value); }
        }

        public static string FlowArrowLayer
        {
            get { return GetStringSetting("FlowArrowLayer", IrrigationLayerPrefix + "Flow Arrow"); }
            set { SetStringSetting("FlowArrowLayer", value); }
        }

        public static double MainLabelHeight
        {
            get { return GetDoubleSetting("MainLabelHeight", 0.125); }
            set { SetDoubleSetting("MainLabelHeight", value); }
        }

        public static string MainLabelLayer
        {
            // The key MainLabelLayerName also matches the "LayerName" check in the control
            // helpers, so forms show it without the prefix.
            get { return GetStringSetting("MainLabelLayerName", IrrigationLayerPrefix + "MainSize"); }
            set { SetStringSetting("MainLabelLayerName", value); }
        }

        public static string LateralSuffix
        {
            // The default is a single double-quote character.
            get { return GetStringSetting("LateralSuffix", "\""); }
            set { SetStringSetting("LateralSuffix", value); }
        }

        public static string MainlineSuffix
        {
            get { return GetStringSetting("MainlineSuffix", "\""); }
            set { SetStringSetting("MainlineSuffix", value); }
        }

        public static string SprinklerLayerName
        {
            get { return GetStringSetting("SprinklerLayerName", IrrigationLayerPrefix + "Sprinkler"); }
            set { SetStringSetting("SprinklerLayerName", value); }
        }

        public static short SprinklerLayerColor
        {
            get { return (short)GetIntSetting("SprinklerLayerColor", 4); }
            set { SetIntSetting("SprinklerLayerColor", value, Active.Database); }
        }

        public static string DesignArcLayerName
        {
            get { return GetStringSetting("DesignArcLayerName", IrrigationLayerPrefix + "Sprinkler-Radius"); }
            set { SetStringSetting("DesignArcLayerName", value); }
        }

        public static short DesignArcLayerColor
        {
            get { return (short)GetIntSetting("DesignArcLayerColor", 8); }
            set { SetIntSetting("DesignArcLayerColor", value, Active.Database); }
        }

        public static string DripFlowLayerName
        {
            get { return GetStringSetting("DripFlowLayerName", IrrigationLayerPrefix + "DripFlows"); }
            set { SetStringSetting("DripFlowLayerName", value); }
        }

        public static string DesignatorLayerName
        {
            get { return GetStringSetting("DesignatorLayerName", IrrigationLayerPrefix + "Designator"); }
            set { SetStringSetting("DesignatorLayerName", value); }
        }

        public static short DesignatorLayerColor
        {
            get { return (short)GetIntSetting("DesignatorLayerColor", 1); }
            set { SetIntSetting("DesignatorLayerColor", value, Active.Database); }
        }

        public static string SprinkFormPressure
        {
            // Kept as text settings: GetStringSetting returns them unparsed, with defaults "50"
            // and "15".
            get { return GetStringSetting("SprinkFormPressure", "50"); }
            set { SetStringSetting("SprinkFormPressure", value); }
        }

        public static string SprinkFormRadius
        {
            get { return GetStringSetting("SprinkFormRadius", "15"); }
            set { SetStringSetting("SprinkFormRadius", value); }
        }

        public static int SprinkFormManufacturer
        {
            get { return GetIntSetting("SprinkFormManufacturer", 0); }
            set { SetIntSetting("SprinkFormManufacturer", value, Active.Database); }
        }

        public static int SprinkFormModel
        {
            get { return GetIntSetting("SprinkFormModel", 0); }
            set { SetIntSetting("SprinkFormModel", value, Active.Database); }
        }

        public static bool ShowFullRotors
        {
            // Bool settings read a registry DWORD when the key is missing from the drawing, where
            // any value above zero means true, and are stored as DxfCode.Bool.
            get { return GetBoolSetting("ShowFullRotors", false); }
            set { SetBoolSetting("ShowFullRotors", value); }
        }

        public static int SprinkFormBlockShape
        {
            get { return GetIntSetting("SprinkFormBlockShape", 0); }
            set { SetIntSetting("SprinkFormBlockShape", value, Active.Database); }
        }

        public static int SprinkFormBlockShapeHash
        {
            get { return GetIntSetting("SprinkFormBlockShape", 0); }
            set { SetIntSetting("SprinkFormBlockShape", value, Active.Database); }
        }

        public static bool RotateLabels
        {
            get { return GetBoolSetting("RotateLabels", true); }
            set { SetBoolSetting("RotateLabels", value); }
        }

        public static bool RotateSprinks
        {
            get { return GetBoolSetting("RotateSprinks", false); }
            set { SetBoolSetting("RotateSprinks", value); }
        }

        public static bool RotateValves
        {
            get { return GetBoolSetting("RotateValves", true); }
            set { SetBoolSetting("RotateValves", value); }
        }

        public static bool FilterSprinklers
        {
            get { return GetBoolSetting("FilterSprinklers", false); }
            set { SetBoolSetting("FilterSprinklers", value); }
        }

        public static bool ShowPipeProp
        {
            get { return GetBoolSetting("ShowPipeProp", false); }
            set { SetBoolSetting("ShowPipeProp", value); }
        }

        public static bool LabelLastPipe
        {
            get { return GetBoolSetting("LabelLastPipe", false); }
            set { SetBoolSetting("LabelLastPipe", value); }
        }

        public static bool ShowFlowArrow
        {
            get { return GetBoolSetting("ShowFlowArrow", false); }
            set { SetBoolSetting("ShowFlowArrow", value); }
        }

        public static bool LabelSmallestPipe
        {
            get { return GetBoolSetting("LabelSmallestPipe", false); }
            set { SetBoolSetting("LabelSmallestPipe", value); }
        }

        public static bool LateralPolylineSprinks
        {
            get { return GetBoolSetting("LateralPolylineSprinks", false); }
            set { SetBoolSetting("LateralPolylineSprinks", value); }
        }

        public static bool LateralMeanderingSprinks
        {
            get { return GetBoolSetting("LateralMeanderingSprinks", false); }
            set { SetBoolSetting("LateralMeanderingSprinks", value); }
        }

        /// <summary>
        /// Resolves a text setting from the active drawing, then the registry, then defaultValue,
        /// and stores a registry or default result in the drawing so the next read is a dictionary
        /// hit. With no document or no settings dictionary it returns defaultValue without storing
        /// anything.
        /// </summary>
        public static string GetStringSetting(string settingName, string defaultValue = "")
        {
            string retVal = defaultValue;
            if (Active.Document == null) { return retVal; }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBDictionary od = Active.GetNamedDictionary(ZALBENEX_SETTINGS, tr);
                if (od == null) { return retVal; }

                if (!od.Contains(settingName))
                {
                    // Registry.GetValue returns null when the key itself is absent and
                    // defaultValue when only the value is absent, so the ?? covers the first case;
                    // a registry value that is not a string makes the cast throw.
                    retVal = (string)(Microsoft.Win32.Registry.GetValue(REG_KEY, settingName, defaultValue) ?? defaultValue);
                    ResultBuffer values = new ResultBuffer(new TypedValue((int)DxfCode.Text, retVal));
                    Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, values);
                }
                else
                {
                    DBObject d = tr.GetObject(od.GetAt(settingName), OpenMode.ForRead);
                    TypedValue[] v = ((Xrecord)d).Data.AsArray();
                    // Only the first TypedValue of the Xrecord is read, and it must hold a string
                    // for the cast to succeed.
                    retVal = (string)v[0].Value;
                }

                // Committed on both branches; the early return above leaves before any write, so
                // disposing without a commit only discards reads.
                tr.Commit();
            }

            return retVal;
        }

        /// <summary>
        /// Stores value as a text Xrecord through Active.AddXrecordToNamedDictionary. With regSave
        /// it also writes a REG_SZ value, which GetStringSetting's string cast can read back in
        /// drawings that lack the key.
        /// </summary>
        public static void SetStringSetting(string settingName, string value, bool regSave = false)
        {
            ResultBuffer values = new ResultBuffer(new TypedValue((int)DxfCode.Text, value));
            Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, values);
            if (regSave) { Microsoft.Win32.Registry.SetValue(REG_KEY, settingName, value, RegistryValueKind.String); }
        }

        /// <summary>
        /// Resolves an int setting from the active drawing, then the custom DWG, then the template
        /// DWT, then defaultValue. It never reads the registry and never stores the result in the
        /// drawing. Each fallback reads a file into a fresh Database, so a missing key costs up to
        /// two drawing reads per call.
        /// </summary>
        public static int GetIntSetting(string settingName, int defaultValue = -99)
        {
            int retVal = defaultValue;
            if (Active.Document == null) { return retVal; }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBDictionary od = Active.GetNamedDictionary(ZALBENEX_SETTINGS, tr);


                // A hit returns here. A miss leaves the using block, which disposes the read-only
                // transaction without a commit before the file lookups begin.
                if (od.Contains(settingName))
                {
                    DBObject d = tr.GetObject(od.GetAt(settingName), OpenMode.ForRead);
                    TypedValue[] v = ((Xrecord)d).Data.AsArray();
                    // SetIntSetting stores values as text, so the value is parsed from its string
                    // form; text that is not an integer throws FormatException.
                    retVal = int.Parse(v[0].Value.ToString());
                    tr.Commit();
                    return retVal;
                }
            }
            // Database(false, true) creates an empty database with no document, used here only to
            // read another file.
            using (Database db = new Database(false, true))
            {
                // A failure to read the custom DWG is ignored. The lookup still runs, and
                // ReadSettingValueFromSideDbNod returns "" for anything it cannot find or read.
                try
                {
                    db.ReadDwgFile(ZALBENEX_Application.CustomDWGPath, FileOpenMode.OpenForReadAndReadShare, true, "");
                }
                catch (System.Exception) { }
                string v = ReadSettingValueFromSideDbNod(db, ZALBENEX_SETTINGS, settingName);
                // An empty string means not found, so a key stored with empty text also falls
                // through to the template.
                if (v != "")
                {
                    retVal = int.Parse(v);
                    return retVal;
                }
            }
            using (Database db = new Database(false, true))
            {
                // Unlike the custom DWG read, this one is not wrapped, so a missing or unreadable
                // template throws to the caller.
                db.ReadDwgFile(ZALBENEX_Application.TemplateDWTPath, System.IO.FileShare.Read, true, "");
                string v = ReadSettingValueFromSideDbNod(db, ZALBENEX_SETTINGS, settingName);
                if (v != "")
                {
                    return int.Parse(v);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Stores the integer as decimal text in the active drawing. With a sideDb other than the
        /// active database, it also writes the same ResultBuffer into that database.
        /// </summary>
        public static void SetIntSetting(string settingName, int value, Database sideDb = null)
        {
            ResultBuffer values = new ResultBuffer(new TypedValue((int)DxfCode.Text, value.ToString()));
            Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, values);
            if (sideDb != null && sideDb != Active.Database)
            {
                SideDatabase.AddXrecordToNamedDictionary(sideDb, ZALBENEX_SETTINGS, settingName, values);
            }
        }

        /// <summary>
        /// This follows the same drawing, registry, default order as GetStringSetting. A registry
        /// hit is stored as DxfCode.Real, as SetDoubleSetting also does, though drawings saved
        /// earlier may still hold the value as text.
        /// </summary>
        public static double GetDoubleSetting(string settingName, double defaultValue = -99)
        {
            double retVal = defaultValue;
            if (Active.Document == null) { return retVal; }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBDictionary od = Active.GetNamedDictionary(ZALBENEX_SETTINGS, tr);


                if (!od.Contains(settingName))
                {
                    // When the value is absent, GetValue returns the boxed default. ToString and
                    // double.Parse both use the current culture, so the default round-trips
                    // unchanged, as does text written by SetDoubleSetting.
                    retVal = double.Parse((Microsoft.Win32.Registry.GetValue(REG_KEY, settingName, defaultValue) ?? defaultValue).ToString());
                    ResultBuffer values = new ResultBuffer(new TypedValue((int)DxfCode.Real, retVal));
                    Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, values);
                }
                else
                {
                    DBObject d = tr.GetObject(od.GetAt(settingName), OpenMode.ForRead);
                    TypedValue[] v = ((Xrecord)d).Data.AsArray();
                    // Parsing the string form accepts both a Real value and a text value; text is
                    // read with the current culture.
                    retVal = double.Parse(v[0].Value.ToString());
                }
                tr.Commit();
            }

            return retVal;
        }

        public static void SetDoubleSetting(string settingName, double value, bool regSave = false)
        {
            // The value is stored as DxfCode.Real, so the stored number does not depend on the
            // culture. GetDoubleSetting reads both the Real and Text forms.
            ResultBuffer values = new ResultBuffer(new TypedValue((int)DxfCode.Real, value));
            Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, values);
            // The registry copy is text in the current culture, matching how GetDoubleSetting
            // parses it.
            if (regSave) { Microsoft.Win32.Registry.SetValue(REG_KEY, settingName, value.ToString(), RegistryValueKind.String); }
        }

        /// <summary>
        /// Uses the same drawing, registry, default order as the string getter and stores the
        /// result as DxfCode.Bool.
        /// </summary>
        public static bool GetBoolSetting(string settingName, bool defaultValue = false)
        {
            bool retVal = defaultValue;
            if (Active.Document == null) { return retVal; }
            using (LockedTransaction tr = Active.Document.TransactionManager.StartLockedTransaction())
            {
                DBDictionary od = Active.GetNamedDictionary(ZALBENEX_SETTINGS, tr);


                if (!od.Contains(settingName))
                {
                    int iTmp = 0;
                    // The default is turned into 0 or 1 so it can stand in for a missing DWORD;
                    // e.g. defaultValue true with no registry value gives 1 > 0, which is true.
                    if (defaultValue) { iTmp = 1; }
                    // The registry value must be a DWORD; a string value makes the int cast throw.
                    retVal = (int)(Microsoft.Win32.Registry.GetValue(REG_KEY, settingName, iTmp) ?? iTmp) > 0;
                    ResultBuffer values = new ResultBuffer(new TypedValue((int)DxfCode.Bool, retVal));
                    Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, values);
                }
                else
                {
                    DBObject d = tr.GetObject(od.GetAt(settingName), OpenMode.ForRead);
                    TypedValue[] v = ((Xrecord)d).Data.AsArray();
                    // Convert.ToBoolean accepts a stored bool, as well as numbers or
                    // "True"/"False" text.
                    retVal = Convert.ToBoolean(v[0].Value);
                }
                tr.Commit();
            }

            return retVal;
        }

        /// <summary>
        /// With regSave the registry gets 1 or 0 as a DWORD, the form that GetBoolSetting casts to
        /// int.
        /// </summary>
        public static void SetBoolSetting(string settingName, bool value, bool regSave = false)
        {
            ResultBuffer values = new ResultBuffer(new TypedValue((int)DxfCode.Bool, value));
            Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, values);
            if (regSave)
            {
                int iTmp = 0;
                if (value) { iTmp = 1; }
                Microsoft.Win32.Registry.SetValue(REG_KEY, settingName, iTmp);
            }
        }

        /// <summary>
        /// Looks up dicName in the database's named objects dictionary and returns the first value
        /// of the settingName Xrecord as a string. It returns "" for a null database, a missing
        /// dictionary or key, an entry that is not an Xrecord, or any exception, so callers cannot
        /// tell a stored empty string from a miss.
        /// </summary>
        public static string ReadSettingValueFromSideDbNod(Database db, string dicName, string settingName)
        {
            string value = "";

            try
            {
                if (db == null) { return value; }

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBDictionary nod = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                    // Each lookup uses as and a null check, so an object of the wrong type yields
                    // "" instead of throwing.
                    if (nod != null && nod.Contains(dicName))
                    {
                        DBDictionary sd = tr.GetObject(nod.GetAt(dicName), OpenMode.ForRead) as DBDictionary;
                        if (sd != null && sd.Contains(settingName))
                        {
                            Xrecord xr = tr.GetObject(sd.GetAt(settingName), OpenMode.ForRead) as Xrecord;
                            if (xr != null)
                            {
                                TypedValue[] v = xr.Data.AsArray();
                                // Only the first TypedValue is read and converted with ToString,
                                // so a Real value is formatted with the current culture.
                                value = v[0].Value.ToString();
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            catch (System.Exception) { }
            return value;
        }

        /// <summary>
        /// Writes one control's value to the setting named by its Tag. Types are matched exactly,
        /// so subclasses of the handled controls are skipped. Tag must be set, because it is
        /// converted with ToString before the length check.
        /// </summary>
        public static void SaveControlSetting(System.Windows.Forms.Control c)
        {
            if (c.GetType() == typeof(System.Windows.Forms.TextBox) && c.Tag.ToString().Length > 0)
            {
                TextBox t = (TextBox)c;
                string sTmp = t.Text;
                // Keys containing "LayerName" are saved with the prefix; e.g. text "Valve" becomes
                // "03284-Valve" under the default prefix.
                if (t.Tag.ToString().Contains("LayerName"))
                {
                    Utililty.IsValidSymbolName(sTmp);
                    sTmp = IrrigationLayerPrefix + sTmp;
                }
                // ReadControlSetting strips the prefix length from LayerName values, so the prefix
                // is added back above for a read-then-save round trip to keep the name.
                SetStringSetting(t.Tag.ToString(), sTmp);
            }
            if (c.GetType() == typeof(System.Windows.Forms.CheckBox) && c.Tag.ToString().Length > 0)
            {
                CheckBox t = (CheckBox)c;
                SetBoolSetting(c.Tag.ToString(), t.Checked);
            }
            if (c.GetType() == typeof(System.Windows.Forms.NumericUpDown) && c.Tag.ToString().Length > 0)
            {
                NumericUpDown t = (NumericUpDown)c;
                // The decimal value becomes a double and is stored as DxfCode.Real.
                SetDoubleSetting(c.Tag.ToString(), Convert.ToDouble(t.Value));
            }
            if (c.GetType() == typeof(System.Windows.Forms.ComboBox) && c.Tag.ToString().Length > 0)
            {
                ComboBox t = (ComboBox)c;
                // SelectedIndex is -1 when nothing is selected; ReadControlSetting ignores such
                // negative values.
                SetIntSetting(c.Tag.ToString(), t.SelectedIndex, Active.Database);

            }
        }

        /// <summary>
        /// Loads the setting named by a control's Tag into that control, using the control's
        /// current value as the default. Unlike SaveControlSetting it has no Tag length check, and
        /// the getter stores a missing string, double or bool key into the drawing.
        /// </summary>
        public static void ReadControlSetting(System.Windows.Forms.Control c)
        {
            if (c.GetType() == typeof(System.Windows.Forms.TextBox))
            {
                TextBox t = (TextBox)c;
                string sTmp = GetStringSetting(c.Tag.ToString(), t.Text);
                if (t.Tag.ToString().Contains("LayerName"))
                {
                    int i = IrrigationLayerPrefix.Length;
                    // The prefix is cut by length, not matched: with prefix "03284-" (6
                    // characters), a stored "03284-Valve" shows as "Valve". A stored name shorter
                    // than the prefix makes Substring throw.
                    sTmp = sTmp.Substring(i);
                }
                t.Text = sTmp;
            }
            if (c.GetType() == typeof(System.Windows.Forms.CheckBox))
            {
                CheckBox t = (CheckBox)c;
                t.Checked = GetBoolSetting(c.Tag.ToString(), t.Checked);
            }
            if (c.GetType() == typeof(System.Windows.Forms.NumericUpDown))
            {
                NumericUpDown t = (NumericUpDown)c;
                // Setting Value outside the control's Minimum and Maximum throws
                // ArgumentOutOfRangeException.
                t.Value = (decimal)GetDoubleSetting(t.Tag.ToString(), Convert.ToDouble(t.Value));
            }
            if (c.GetType() == typeof(System.Windows.Forms.ComboBox))
            {
                ComboBox t = (ComboBox)c;
                int index;
                // Text that parses as an integer is used as the default index; otherwise the
                // current selection is the default.
                if (!int.TryParse(t.Text, out index))
                {
                    index = t.SelectedIndex;
                }
                {
                    // The int getter does not store this default in the drawing, so a miss is
                    // resolved again on the next read; e.g. Text "2" with a stored 4 and five
                    // items selects item 4.
                    int iTmp = GetIntSetting(t.Tag.ToString(), index);
                    // A negative stored value, such as -1 for no selection, keeps the default
                    // index.
                    if (iTmp >= 0)
                    {
                        index = iTmp;
                    }
                    // Only indexes below Count are applied; a larger one keeps the previous
                    // selection.
                    if (index < t.Items.Count && t.Items.Count > 0)
                    {
                        if (index >= 0)
                        {
                            t.SelectedIndex = index;
                        }
                        else
                        {
                            // A negative index on a non-empty list selects the first item; e.g. no
                            // text, no selection and no stored value give index -1 and so item 0.
                            t.SelectedIndex = 0;
                        }
                    }

                }
            }
        }
    }
}
