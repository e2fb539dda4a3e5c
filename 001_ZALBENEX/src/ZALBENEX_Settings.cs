/*
 * Keeps per-drawing program settings as single-value Xrecords under one named dictionary. Each
 * static property supplies a fallback in its getter and writes straight to the drawing in its
 * setter. String, double and bool getters look the name up in the active drawing; when an existing
 * dictionary lacks it, they take the registry value under REG_KEY or the fallback and write that
 * into the drawing, so the first read fixes the value for that drawing. Int getters instead fall
 * back through a custom settings drawing and then the template drawing, and write nothing back.
 * ReadControlSetting and SaveControlSetting move values between WinForms controls and these
 * stores, using each control's Tag as the setting name.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using ZALBENEX.AutoCAD_Extensions;
using Autodesk.AutoCAD.DatabaseServices;

namespace ZALBENEX
{
  /// <summary>
  /// Settings live as Xrecords in the drawing's ZALBENEX_SETTINGS named dictionary, keyed by property
  /// name, so each drawing keeps its own values. Every getter returns the hard-coded fallback when
  /// no document is open.
  /// </summary>
  public static class ZALBENEX_Settings
  {
    /// <summary>
    /// Full path including the root hive, the form the static Registry.GetValue and
    /// Registry.SetValue take; the string, double and bool getters read it only when the drawing
    /// lacks an entry, and setters write it only when called with regSave true.
    /// </summary>
    public const string REG_KEY = @"HKEY_CURRENT_USER\SOFTWARE\ZALBENEX";

    /// <summary>
    /// Name of the dictionary inside each drawing's named objects dictionary; GetIntSetting
    /// searches for the same name in the custom and template drawings.
    /// </summary>
    private const string ZALBENEX_SETTINGS = "ZALBENEX_SETTINGS";

    #region Properties

    /// <summary>
    /// Root of most layer-name fallbacks below; those getters read this first, so the first read of
    /// a layer name can also store the prefix in the drawing.
    /// </summary>
    public static string IrrigationLayerPrefix
    {
      get => GetStringSetting(nameof(IrrigationLayerPrefix), "03284-");

      set => SetStringSetting(nameof(IrrigationLayerPrefix), value);
    }

    public static string ControllerLayerName
    {
      // The fallback is built from the current prefix, e.g. "03284-" gives "03284-Controller";
      // once read, the full name is stored in the drawing, so a later change to the prefix does
      // not alter it.
      get => GetStringSetting(nameof(ControllerLayerName), IrrigationLayerPrefix + "Controller");

      set => SetStringSetting(nameof(ControllerLayerName), value);
    }

    public static short ControllerLayerColor
    {
      // Colors go through the int path and are narrowed to short; a color missing from the drawing
      // is taken from the custom drawing, then the template, before the fallback 3 is used.
      get => (short) GetIntSetting(nameof(ControllerLayerColor), 3);

      set => SetIntSetting(nameof(ControllerLayerColor), value, Active.Database);
    }

    public static string LayoutLayerName
    {
      get => GetStringSetting(nameof(LayoutLayerName), IrrigationLayerPrefix + "Layout");

      set => SetStringSetting("LayoutLayerName", value);
    }

    public static short LayoutLayerColor
    {
      get => (short) GetIntSetting(nameof(LayoutLayerColor), 7);

      set => SetIntSetting(nameof(LayoutLayerColor), value, Active.Database);
    }

    public static string LateralLayerName
    {
      get => GetStringSetting(nameof(LateralLayerName), IrrigationLayerPrefix + "Lateral Pipe");

      set => SetStringSetting(nameof(LateralLayerName), value);
    }

    public static short LateralColor
    {
      get => (short) GetIntSetting(nameof(LateralColor), 3);

      set => SetIntSetting(nameof(LateralColor), value, Active.Database);
    }

    public static string SleeveLayerName
    {
      get => GetStringSetting(nameof(SleeveLayerName), IrrigationLayerPrefix + "Sleeve");

      set => SetStringSetting(nameof(SleeveLayerName), value);
    }

    public static short SleeveLayerColor
    {
      get => (short) GetIntSetting(nameof(SleeveLayerColor), 8);

      set => SetIntSetting(nameof(SleeveLayerColor), value, Active.Database);
    }

    /// <summary>
    /// Being an int setting, its fallback 9 applies only when neither the drawing, the custom
    /// settings drawing nor the template holds the key.
    /// </summary>
    public static int SleevePipe
    {
      get => GetIntSetting(nameof(SleevePipe), 9);

      set => SetIntSetting(nameof(SleevePipe), value, Active.Database);
    }

    /// <summary>
    /// A double missing from the drawing takes the registry value, else 0.125, and that value is
    /// then stored in the drawing as a Real.
    /// </summary>
    public static double SleeveWidth
    {
      get => GetDoubleSetting(nameof(SleeveWidth), 0.125);

      set => SetDoubleSetting(nameof(SleeveWidth), value);
    }

    public static double MaxLatVelocity
    {
      get => GetDoubleSetting(nameof(MaxLatVelocity), 5.0);

      set => SetDoubleSetting(nameof(MaxLatVelocity), value);
    }

    public static double MaxPressureDrop
    {
      get => GetDoubleSetting(nameof(MaxPressureDrop), 10.0);

      set => SetDoubleSetting(nameof(MaxPressureDrop), value);
    }

    public static string ValveLayerName
    {
      get => GetStringSetting(nameof(ValveLayerName), IrrigationLayerPrefix + "Valve");

      set => SetStringSetting(nameof(ValveLayerName), value);
    }

    public static short ValveLayerColor
    {
      get => (short) GetIntSetting(nameof(ValveLayerColor), 30);

      set => SetIntSetting(nameof(ValveLayerColor), value, Active.Database);
    }

    public static int LateralPipe
    {
      get => GetIntSetting(nameof(LateralPipe), 3);

      set => SetIntSetting(nameof(LateralPipe), value, Active.Database);
    }

    public static double LateralWidth
    {
      get => GetDoubleSetting(nameof(LateralWidth), 0.0);

      set => SetDoubleSetting(nameof(LateralWidth), value);
    }

    public static string MainLineLayerName
    {
      get => GetStringSetting(nameof(MainLineLayerName), IrrigationLayerPrefix + "Mainline");

      set => SetStringSetting(nameof(MainLineLayerName), value);
    }

    public static short MainLineColor
    {
      get => (short) GetIntSetting(nameof(MainLineColor), 1);

      set => SetIntSetting(nameof(MainLineColor), value, Active.Database);
    }

    public static double MainlineWidth
    {
      get => GetDoubleSetting(nameof(MainlineWidth), 0.025);

      set => SetDoubleSetting(nameof(MainlineWidth), value);
    }

    public static string PolyDripLayerName
    {
      get => GetStringSetting(nameof(PolyDripLayerName), IrrigationLayerPrefix + "Poly Drip");

      set => SetStringSetting(nameof(PolyDripLayerName), value);
    }

    public static short PolyDripColor
    {
      get => (short) GetIntSetting(nameof(PolyDripColor), 50);

      set => SetIntSetting(nameof(PolyDripColor), value, Active.Database);
    }

    public static double PolyDripWidth
    {
      get => GetDoubleSetting(nameof(PolyDripWidth), 0.0);

      set => SetDoubleSetting(nameof(PolyDripWidth), value);
    }

    public static int PolyDripPipe
    {
      get => GetIntSetting(nameof(PolyDripPipe), 74);

      set => SetIntSetting(nameof(PolyDripPipe), value, Active.Database);
    }

    public static int ShrubDripPipe
    {
      get => GetIntSetting(nameof(ShrubDripPipe), 1);

      set => SetIntSetting(nameof(ShrubDripPipe), value, Active.Database);
    }

    public static string ShrubDripLayerName
    {
      get => GetStringSetting(nameof(ShrubDripLayerName), IrrigationLayerPrefix + "Shrub Drip");
      set => SetStringSetting(nameof(ShrubDripLayerName), value);
    }

    public static short ShrubDripColor
    {
      get => (short) GetIntSetting(nameof(ShrubDripColor), 50);

      set => SetIntSetting(nameof(ShrubDripColor), value, Active.Database);
    }

    public static double ShrubDripWidth
    {
      get => GetDoubleSetting(nameof(ShrubDripWidth), 0.0);

      set => SetDoubleSetting(nameof(ShrubDripWidth), value);
    }

    public static int TreeDripPipe
    {
      get => GetIntSetting(nameof(TreeDripPipe), 1);

      set => SetIntSetting(nameof(TreeDripPipe), value, Active.Database);
    }

    public static string TreeDripLayerName
    {
      get => GetStringSetting(nameof(TreeDripLayerName), IrrigationLayerPrefix + "Tree Drip");

      set => SetStringSetting(nameof(TreeDripLayerName), value);
    }

    public static short TreeDripColor
    {
      get => (short) GetIntSetting(nameof(TreeDripColor), 50);

      set => SetIntSetting(nameof(TreeDripColor), value, Active.Database);
    }

    public static double TreeDripWidth
    {
      get => GetDoubleSetting(nameof(TreeDripWidth), 0.0);

      set => SetDoubleSetting(nameof(TreeDripWidth), value);
    }


    public static short MainLabelColor
    {
      get => (short) GetIntSetting(nameof(MainLabelColor), 1);

      set => SetIntSetting(nameof(MainLabelColor), value, Active.Database);
    }

    public static short LatLabelColor
    {
      get => (short) GetIntSetting(nameof(LatLabelColor), 3);

      set => SetIntSetting(nameof(LatLabelColor), value, Active.Database);
    }

    public static int ColorPipesBy
    {
      get => (short) GetIntSetting(nameof(ColorPipesBy), 0);

      set => SetIntSetting(nameof(ColorPipesBy), value, Active.Database);
    }

    public static int MainLinePipe
    {
      get => GetIntSetting(nameof(MainLinePipe), 7);

      set => SetIntSetting(nameof(MainLinePipe), value, Active.Database);
    }

    public static double MainLineWidth
    {
      get => GetDoubleSetting(nameof(MainLineWidth), 0.025);

      set => SetDoubleSetting(nameof(MainLineWidth), value);
    }

    public static double ValveFlow1
    {
      get => GetDoubleSetting(nameof(ValveFlow1), 25.0);

      set => SetDoubleSetting(nameof(ValveFlow1), value);
    }

    public static double ValveFlow15
    {
      get => GetDoubleSetting(nameof(ValveFlow15), 50.0);

      set => SetDoubleSetting(nameof(ValveFlow15), value);
    }

    public static double ValveFlow2
    {
      get => GetDoubleSetting(nameof(ValveFlow2), 85.0);

      set => SetDoubleSetting(nameof(ValveFlow2), value);
    }

    public static double DesignatorSize
    {
      get => GetDoubleSetting(nameof(DesignatorSize), 0.6);

      set => SetDoubleSetting(nameof(DesignatorSize), value);
    }

    public static double PaintRadius
    {
      get => GetDoubleSetting(nameof(PaintRadius), 4.0);

      set => SetDoubleSetting(nameof(PaintRadius), value);
    }


    public static double LatLabelHeight
    {
      get => GetDoubleSetting(nameof(LatLabelHeight), 0.1);

      set => SetDoubleSetting(nameof(LatLabelHeight), value);
    }


    public static string LatLabelLayer
    {
      get => GetStringSetting(nameof(LatLabelLayer), IrrigationLayerPrefix + "Lateral Size");
      set => SetStringSetting(nameof(LatLabelLayer), value);
    }

    public static string HydraulicPropertyLayer
    {
      get => GetStringSetting(nameof(HydraulicPropertyLayer), IrrigationLayerPrefix + "Hydraulic Properties");

      set => SetStringSetting(nameof(HydraulicPropertyLayer), value);
    }

    public static string FlowArrowLayer
    {
      get => GetStringSetting(nameof(FlowArrowLayer), IrrigationLayerPrefix + "Flow Arrow");

      set => SetStringSetting(nameof(FlowArrowLayer), value);
    }

    public static double MainLabelHeight
    {
      get => GetDoubleSetting(nameof(MainLabelHeight), 0.125);

      set => SetDoubleSetting(nameof(MainLabelHeight), value);
    }

    public static string MainLabelLayer
    {
      get => GetStringSetting(nameof(MainLabelLayer), IrrigationLayerPrefix + "MainSize");

      set => SetStringSetting(nameof(MainLabelLayer), value);
    }


    public static string LateralSuffix
    {
      get => GetStringSetting(nameof(LateralSuffix), "\"");

      set => SetStringSetting(nameof(LateralSuffix), value);
    }

    public static string MainlineSuffix
    {
      get => GetStringSetting(nameof(MainlineSuffix), "\"");

      set => SetStringSetting(nameof(MainlineSuffix), value);
    }

    public static string SprinklerLayerName
    {
      get => GetStringSetting(nameof(SprinklerLayerName), IrrigationLayerPrefix + "Sprinkler");

      set => SetStringSetting(nameof(SprinklerLayerName), value);
    }

    public static short SprinklerLayerColor
    {
      get => (short) GetIntSetting(nameof(SprinklerLayerColor), 4);

      set => SetIntSetting(nameof(SprinklerLayerColor), value, Active.Database);
    }

    public static string DesignArcLayerName
    {
      get => GetStringSetting(nameof(DesignArcLayerName), IrrigationLayerPrefix + "Sprinkler-Radius");

      set => SetStringSetting(nameof(DesignArcLayerName), value);
    }

    public static short DesignArcLayerColor
    {
      get => (short) GetIntSetting(nameof(DesignArcLayerColor), 8);

      set => SetIntSetting(nameof(DesignArcLayerColor), value, Active.Database);
    }

    public static string DripFlowLayerName
    {
      get => GetStringSetting(nameof(DripFlowLayerName), IrrigationLayerPrefix + "DripFlows");

      set => SetStringSetting(nameof(DripFlowLayerName), value);
    }

    public static string DesignatorLayerName
    {
      get => GetStringSetting(nameof(DesignatorLayerName), IrrigationLayerPrefix + "Designator");

      set => SetStringSetting(nameof(DesignatorLayerName), value);
    }

    public static short DesignatorLayerColor
    {
      get => (short) GetIntSetting(nameof(DesignatorLayerColor), 1);

      set => SetIntSetting(nameof(DesignatorLayerColor), value, Active.Database);
    }


    public static string SprinkFormPressure
    {
      get => GetStringSetting(nameof(SprinkFormPressure), "50");

      set => SetStringSetting(nameof(SprinkFormPressure), value);
    }

    public static string SprinkFormRadius
    {
      get => GetStringSetting(nameof(SprinkFormRadius), "15");

      set => SetStringSetting(nameof(SprinkFormRadius), value);
    }

    public static int SprinkFormManufacturer
    {
      get => GetIntSetting(nameof(SprinkFormManufacturer), 0);

      set => SetIntSetting(nameof(SprinkFormManufacturer), value, Active.Database);
    }

    public static int SprinkFormModel
    {
      get => GetIntSetting(nameof(SprinkFormModel), 0);

      set => SetIntSetting(nameof(SprinkFormModel), value, Active.Database);
    }

    /// <summary>
    /// Bool getters called without a second argument fall back to false, which also becomes the
    /// registry default 0.
    /// </summary>
    public static bool ShowFullRotors
    {
      get => GetBoolSetting(nameof(ShowFullRotors));

      set => SetBoolSetting(nameof(ShowFullRotors), value);
    }

    public static int SprinkFormBlockShape
    {
      get => GetIntSetting(nameof(SprinkFormBlockShape), 0);

      set => SetIntSetting(nameof(SprinkFormBlockShape), value, Active.Database);
    }
    /// <summary>
    /// Reads and writes the same key as SprinkFormBlockShape, so the two properties share one
    /// stored value.
    /// </summary>
    public static int SprinkFormBlockShapeHash
    {
      get => GetIntSetting(nameof(SprinkFormBlockShape), 0);

      set => SetIntSetting(nameof(SprinkFormBlockShape), value, Active.Database);
    }

    /// <summary>
    /// Falls back to true, which GetBoolSetting passes to the registry lookup as 1.
    /// </summary>
    public static bool RotateLabels
    {
      get => GetBoolSetting(nameof(RotateLabels), true);

      set => SetBoolSetting(nameof(RotateLabels), value);
    }

    public static bool RotateSprinks
    {
      get => GetBoolSetting(nameof(RotateSprinks));

      set => SetBoolSetting(nameof(RotateSprinks), value);
    }

    public static bool RotateValves
    {
      get => GetBoolSetting(nameof(RotateValves), true);

      set => SetBoolSetting(nameof(RotateValves), value);
    }

    public static bool FilterSprinklers
    {
      get => GetBoolSetting(nameof(FilterSprinklers));

      set => SetBoolSetting(nameof(FilterSprinklers), value);
    }

    public static bool ShowPipeProp
    {
      get => GetBoolSetting(nameof(ShowPipeProp));

      set => SetBoolSetting(nameof(ShowPipeProp), value);
    }

    public static bool LabelLastPipe
    {
      get => GetBoolSetting(nameof(LabelLastPipe));

      set => SetBoolSetting(nameof(LabelLastPipe), value);
    }

    public static bool ShowFlowArrow
    {
      get => GetBoolSetting(nameof(ShowFlowArrow));

      set => SetBoolSetting(nameof(ShowFlowArrow), value);
    }

    public static bool LabelSmallestPipe
    {
      get => GetBoolSetting(nameof(LabelSmallestPipe));

      set => SetBoolSetting(nameof(LabelSmallestPipe), value);
    }

    public static bool LateralPolylineSprinks
    {
      get => GetBoolSetting(nameof(LateralPolylineSprinks));

      set => SetBoolSetting(nameof(LateralPolylineSprinks), value);
    }

    public static bool LateralMeanderingSprinks
    {
      get => GetBoolSetting(nameof(LateralMeanderingSprinks));

      set => SetBoolSetting(nameof(LateralMeanderingSprinks), value);
    }

    #endregion

    #region String settings

    /// <summary>
    /// Return the setting entered under the supplied key in the ZALBENEX_SETTINGS dictionary. If none exists
    /// in the current drawing, save the default value to the dictionary and return that value.
    /// </summary>
    /// <param name="settingName">Name of the setting.</param>
    /// <param name="defaultValue">Default value of the setting.</param>
    public static string GetStringSetting(string settingName, string defaultValue = "")
    {
      // Starts as the fallback so every early exit returns it unchanged.
      var result = defaultValue;

      if (Active.Document == null)
        return result;

      // StartLockedTransaction also locks the document for the lookup; the transaction is
      // committed on both branches below.
      using (var transaction = Active.Document.TransactionManager.StartLockedTransaction())
      {
        var settingsDictionary = Active.GetNamedDictionary(ZALBENEX_SETTINGS, transaction);

        // When GetNamedDictionary yields null, the fallback is returned and nothing is stored.
        if (settingsDictionary == null)
          return result;

        if (!settingsDictionary.Contains(settingName))
        {
          // Registry.GetValue returns null when the REG_KEY key itself is missing and defaultValue
          // when only the named value is, so result ends as a string either way; the cast expects
          // a string registry value.
          result = (string) Registry.GetValue(REG_KEY, settingName, defaultValue) ?? defaultValue;

          var resultBuffer = new ResultBuffer(new TypedValue((int) DxfCode.Text, result));
          // Writing the value back means later reads take the else branch, so the registry is no
          // longer consulted for this drawing.
          Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);
        }
        else
        {
          var xrecordObjectId = settingsDictionary.GetAt(settingName);

          var xrecord = (Xrecord) transaction.GetObject(xrecordObjectId, OpenMode.ForRead);
          // Only the first typed value is read, and the cast expects Text, which is what both
          // writers of string settings store.
          var typedValue = xrecord.Data.AsArray()[0];
          result = (string) typedValue.Value;
        }

        transaction.Commit();
      }

      return result;
    }

    /// <summary>
    /// Overwrites the drawing entry with a Text value; the registry copy is written only when
    /// regSave is true.
    /// </summary>
    public static void SetStringSetting(string settingName, string value, bool regSave = false)
    {
      var resultBuffer = new ResultBuffer(new TypedValue((int) DxfCode.Text, value));
      Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);


      if (regSave)
        Registry.SetValue(REG_KEY, settingName, value, RegistryValueKind.String);
    }

    #endregion

    #region Int Settings

    /// <summary>
    /// An int missing from the drawing is looked up in the custom settings drawing and then the
    /// template drawing, never in the registry, and the value found is not written back. Example:
    /// with the drawing lacking LateralPipe and the custom drawing holding "5", the result is 5; if
    /// neither side drawing holds it, the property's fallback 3 is returned.
    /// </summary>
    public static int GetIntSetting(string settingName, int defaultValue = -99)
    {
      var result = defaultValue;
      Database db;

      if (Active.Document == null)
        return result;

      using (var transaction = Active.Document.TransactionManager.StartLockedTransaction())
      {
        var settingsDictionary = Active.GetNamedDictionary(ZALBENEX_SETTINGS, transaction);

        // Stored Text such as "7" is parsed; text that is not an integer makes int.Parse throw.
        if (settingsDictionary.Contains(settingName))
        {
          var xrecordObjectId = settingsDictionary.GetAt(settingName);

          var xrecord = (Xrecord) transaction.GetObject(xrecordObjectId, OpenMode.ForRead);
          var typedValue = xrecord.Data.AsArray()[0];
          result = int.Parse(typedValue.Value.ToString());
          transaction.Commit();
          return result;
        }
      }

      // Check the custom settings drawing
      using (db = new Database(false, true))
      {
        try
        {
          // A failed read is swallowed, leaving the empty database, whose lookup returns "" and so
          // falls through to the template.
          db.ReadDwgFile(ZALBENEX_Application.CustomDWGPath, FileOpenMode.OpenForReadAndReadShare, true, "");
        }
        catch (System.Exception) { }

        // An empty string means not found, since the helper returns "" for every miss and every
        // error.
        var tempString = ReadSettingValueFromSideDbNod(db, ZALBENEX_SETTINGS, settingName);
        if (tempString != "")
        {
          result = int.Parse(tempString);
          return result;
        }
      }

      // Check the Template Drawing
      using (db = new Database(false, true))
      {
        // This read has no catch, so a missing or unreadable template throws to the caller.
        db.ReadDwgFile(ZALBENEX_Application.TemplateDWTPath, FileShare.Read, true, "");

        var tempString = ReadSettingValueFromSideDbNod(db, ZALBENEX_SETTINGS, settingName);
        if (tempString != "")
          return int.Parse(tempString);
      }

      // Still nothing; return the default.
      return defaultValue;
    }

    /// <summary>
    /// Stores the number as Text, e.g. 30 becomes "30", which GetIntSetting parses back. A second
    /// copy goes into sideDb only when it is given and is a different object from Active.Database;
    /// the same ResultBuffer serves both writes.
    /// </summary>
    public static void SetIntSetting(string settingName, int value, Database sideDb = null)
    {
      var resultBuffer = new ResultBuffer(new TypedValue((int) DxfCode.Text, value.ToString()));
      Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);


      if (sideDb != null && sideDb != Active.Database)
        sideDb.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);
    }

    #endregion

    #region Double Settings

    /// <summary>
    /// Follows the GetStringSetting flow, but a registry value, which SetDoubleSetting writes as a
    /// string, is turned into text and parsed. Example: a missing entry with fallback 5.0 and no
    /// registry value parses "5" back to 5 and stores 5 as a Real.
    /// </summary>
    public static double GetDoubleSetting(string settingName, double defaultValue = -99)
    {
      var result = defaultValue;

      if (Active.Document == null)
        return result;


      using (var transaction = Active.Document.TransactionManager.StartLockedTransaction())
      {
        var settingsDictionary = Active.GetNamedDictionary(ZALBENEX_SETTINGS, transaction);

        if (!settingsDictionary.Contains(settingName))
        {
          result = double.Parse((Registry.GetValue(REG_KEY, settingName, defaultValue) ?? defaultValue).ToString());

          // This path stores a Real, as SetDoubleSetting does; the read branch uses ToString and
          // parse, so the Text form of older drawings reads back too.
          var resultBuffer = new ResultBuffer(new TypedValue((int) DxfCode.Real, result));
          Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);
        }
        else
        {
          var xrecordObjectId = settingsDictionary.GetAt(settingName);

          var xrecord = (Xrecord) transaction.GetObject(xrecordObjectId, OpenMode.ForRead);
          var typedValue = xrecord.Data.AsArray()[0];
          // Both ToString and double.Parse use the current culture.
          result = double.Parse(typedValue.Value.ToString());
        }

        transaction.Commit();
      }

      return result;
    }

    public static void SetDoubleSetting(string settingName, double value, bool regSave = false)
    {
      // Stored as a Real, so the stored number does not depend on the culture; GetDoubleSetting
      // reads both the Real and Text forms.
      var resultBuffer = new ResultBuffer(new TypedValue((int) DxfCode.Real, value));
      Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);


      // The registry copy is a string value, which the read path in GetDoubleSetting parses back.
      if (regSave)
        Registry.SetValue(REG_KEY, settingName, value, RegistryValueKind.String);
    }

    #endregion

    #region Bool Settings

    /// <summary>
    /// A missing drawing entry takes the registry integer, tested as greater than zero, or else the
    /// fallback turned into 1 or 0; the result is then stored in the drawing as a Bool.
    /// </summary>
    public static bool GetBoolSetting(string settingName, bool defaultValue = false)
    {
      var result = defaultValue;

      if (Active.Document == null)
        return result;


      using (var transaction = Active.Document.TransactionManager.StartLockedTransaction())
      {
        var settingsDictionary = Active.GetNamedDictionary(ZALBENEX_SETTINGS, transaction);

        if (!settingsDictionary.Contains(settingName))
        {
          var tempInt = 0;
          if (defaultValue)
            tempInt = 1;

          // The cast expects a DWORD registry value such as SetBoolSetting writes; e.g. a stored 1
          // gives true and a stored 0 gives false.
          result = (int) (Registry.GetValue(REG_KEY, settingName, tempInt) ?? tempInt) > 0;

          var resultBuffer = new ResultBuffer(new TypedValue((int) DxfCode.Bool, result));
          Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);
        }
        else
        {
          var xrecordObjectId = settingsDictionary.GetAt(settingName);

          var xrecord = (Xrecord) transaction.GetObject(xrecordObjectId, OpenMode.ForRead);
          var typedValue = xrecord.Data.AsArray()[0];
          // Convert.ToBoolean treats any nonzero number as true.
          result = Convert.ToBoolean(typedValue.Value);
        }

        transaction.Commit();
      }
      return result;
    }

    /// <summary>
    /// Writes the drawing entry, then, only with regSave, the registry value as the int 1 or 0,
    /// which Registry.SetValue stores as a DWORD to match the cast in GetBoolSetting.
    /// </summary>
    public static void SetBoolSetting(string settingName, bool value, bool regSave = false)
    {
      var resultBuffer = new ResultBuffer(new TypedValue((int) DxfCode.Bool, value));
      Active.AddXrecordToNamedDictionary(ZALBENEX_SETTINGS, settingName, resultBuffer);


      if (!regSave)
        return;

      var tempInt = 0;
      if (value)
        tempInt = 1;

      Registry.SetValue(REG_KEY, settingName, tempInt);
    }

    #endregion

    /// <summary>
    /// Loads from the input database, not necessarily the active one.
    /// </summary>
    public static string ReadSettingValueFromSideDbNod(Database db, string dicName, string settingName)
    {
      // Walks the named objects dictionary, then the dicName dictionary, then the settingName
      // Xrecord, and returns the first typed value as text; "" stands for a null database, any
      // missing level, or any exception, which the catch swallows.
      string result = "";

      try
      {
        if (db == null)
          return result;

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
          var nod = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
          if (nod != null)
          {
            if (nod.Contains(dicName))
            {
              var dbDictionary = tr.GetObject(nod.GetAt(dicName), OpenMode.ForRead) as DBDictionary;
              if (dbDictionary != null && dbDictionary.Contains(settingName))
              {
                var xrecord = tr.GetObject(dbDictionary.GetAt(settingName), OpenMode.ForRead) as Xrecord;
                if (xrecord != null)
                {
                  var typedValue = xrecord.Data.AsArray()[0];
                  result = typedValue.Value.ToString();
                }
              }
            }
          }
          tr.Commit();
        }
      }
      catch (Exception)
      {
        // ignored
      }

      return result;
    }

    /// <summary>
    /// Saves only controls whose exact type is TextBox, CheckBox, NumericUpDown or ComboBox, each
    /// under its Tag text; an empty Tag skips the control, and the Tag must be non-null because
    /// ToString is called on it. Text goes to a Text entry, check state to a Bool, numeric value to
    /// a Real and selected index to an int.
    /// </summary>
    public static void SaveControlSetting(Control c)
    {
      // Save all of the settings to the NOD
      if (c.GetType() == typeof(TextBox) && c.Tag.ToString().Length > 0)
      {
        var temp = (TextBox) c;
        var value = temp.Text;
        if (temp.Tag.ToString().Contains("LayerName"))
          Utililty.IsValidSymbolName(value);
        // The text is stored as typed, so a layer name shown without its prefix by
        // ReadControlSetting is saved without it.
        SetStringSetting(temp.Tag.ToString(), value);
      }

      if (c.GetType() == typeof(CheckBox) && c.Tag.ToString().Length > 0)
      {
        var temp = (CheckBox) c;
        SetBoolSetting(c.Tag.ToString(), temp.Checked);
      }

      if (c.GetType() == typeof(NumericUpDown) && c.Tag.ToString().Length > 0)
      {
        var temp = (NumericUpDown) c;
        // NumericUpDown.Value is a decimal, converted to double for the Real store.
        SetDoubleSetting(c.Tag.ToString(), Convert.ToDouble(temp.Value));
      }

      if (c.GetType() == typeof(ComboBox) && c.Tag.ToString().Length > 0)
      {
        var temp = (ComboBox) c;
        // The selected index is saved, -1 when nothing is selected, which ReadControlSetting later
        // treats as keeping the default index.
        SetIntSetting(c.Tag.ToString(), temp.SelectedIndex, Active.Database);
      }
    }

    /// <summary>
    /// Fills each control from the setting named by its Tag, passing the control's current value as
    /// the fallback, so a setting absent everywhere leaves the control as designed; for strings,
    /// doubles and bools, that fallback is also stored in the drawing.
    /// </summary>
    public static void ReadControlSetting(Control c)
    {
      // Read all of the settings from the NOD
      if (c.GetType() == typeof(TextBox))
      {
        var temp = (TextBox) c;
        var newText = GetStringSetting(c.Tag.ToString(), temp.Text);

        // Layer names are shown without the prefix; e.g. with prefix "03284-", "03284-Valve"
        // displays as "Valve".
        if (temp.Tag.ToString().Contains("LayerName") && newText.StartsWith(IrrigationLayerPrefix))
        {
          var index = IrrigationLayerPrefix.Length;
          newText = newText.Substring(index);
        }

        temp.Text = newText;
      }

      if (c.GetType() == typeof(CheckBox))
      {
        var temp = (CheckBox) c;
        temp.Checked = GetBoolSetting(c.Tag.ToString(), temp.Checked);
      }

      if (c.GetType() == typeof(NumericUpDown))
      {
        var temp = (NumericUpDown) c;
        // The result must lie within the control's Minimum and Maximum, since setting Value
        // outside them throws ArgumentOutOfRangeException.
        temp.Value = (decimal) GetDoubleSetting(temp.Tag.ToString(), Convert.ToDouble(temp.Value));
      }

      if (c.GetType() == typeof(ComboBox))
      {
        var temp = (ComboBox) c;
        var currentIndex = -99;

        // Text that parses as an integer is the default index; otherwise the current selection
        // is.
        if (!int.TryParse(temp.Text, out currentIndex))
          currentIndex = temp.SelectedIndex;
        {
          // The braced block around this line runs in every case; only the assignment above
          // depends on TryParse. Example: Text "2" gives currentIndex 2; a stored 4 replaces it
          // and is selected if the list holds more than four items.
          var newValue = GetIntSetting(temp.Tag.ToString(), currentIndex);
          // A negative stored value, such as the -99 default, keeps the default index.
          if (newValue >= 0)
            currentIndex = newValue;

          // An index at or past the item count, or an empty list, leaves the selection unchanged;
          // a negative index, such as -1 from an unselected list, selects the first item.
          if (currentIndex < temp.Items.Count && temp.Items.Count > 0)
          {
            if (currentIndex >= 0)
              temp.SelectedIndex = currentIndex;
            else
              temp.SelectedIndex = 0;
          }
        }
      }
    }
  }
}
