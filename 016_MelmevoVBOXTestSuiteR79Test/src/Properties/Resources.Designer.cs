using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Melmevo.VBOXTestSuite.R79Test.Properties
{
  [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
  [DebuggerNonUserCode]
  internal class Resources
  {
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal Resources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
      get
      {
        if (resourceMan == null)
          resourceMan = new ResourceManager("Melmevo.VBOXTestSuite.R79Test.Properties.Resources", typeof(Resources).Assembly);
        return resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
      get => resourceCulture;
      set => resourceCulture = value;
    }

    private static string Get(string name) => ResourceManager.GetString(name, resourceCulture);

    internal static string Caption_AudioAlert => Get("Caption_AudioAlert");
    internal static string Caption_ClosestToL1 => Get("Caption_ClosestToL1");
    internal static string Caption_ClosestToL2 => Get("Caption_ClosestToL2");
    internal static string Caption_Delta => Get("Caption_Delta");
    internal static string Caption_No => Get("Caption_No");
    internal static string Caption_NotApplicable => Get("Caption_NotApplicable");
    internal static string Caption_Off => Get("Caption_Off");
    internal static string Caption_On => Get("Caption_On");
    internal static string Caption_OpticalAlert => Get("Caption_OpticalAlert");
    internal static string Caption_RangeS1L1 => Get("Caption_RangeS1L1");
    internal static string Caption_RangeS2L2 => Get("Caption_RangeS2L2");
    internal static string Caption_Time => Get("Caption_Time");
    internal static string Caption_Yes => Get("Caption_Yes");
    internal static string Column_LaneCross => Get("Column_LaneCross");
    internal static string Column_LateralAcceleration => Get("Column_LateralAcceleration");
    internal static string Column_LateralJerk => Get("Column_LateralJerk");
    internal static string Column_MaximumLateralAcceleration => Get("Column_MaximumLateralAcceleration");
    internal static string Column_MaximumSpeed => Get("Column_MaximumSpeed");
    internal static string Column_MinimumLateralAcceleration => Get("Column_MinimumLateralAcceleration");
    internal static string Column_MinimumSpeed => Get("Column_MinimumSpeed");
    internal static string Column_RunDuration => Get("Column_RunDuration");
    internal static string Gate_EndLine => Get("Gate_EndLine");
    internal static string Gate_StartLine => Get("Gate_StartLine");
    internal static string Plugin_Description_Csf => Get("Plugin_Description_Csf");
    internal static string Plugin_Description_LaneKeep => Get("Plugin_Description_LaneKeep");
    internal static string Plugin_Description_LatAcc => Get("Plugin_Description_LatAcc");
    internal static string Plugin_Title_Csf => Get("Plugin_Title_Csf");
    internal static string Plugin_Title_LaneKeep => Get("Plugin_Title_LaneKeep");
    internal static string Plugin_Title_LatAcc => Get("Plugin_Title_LatAcc");
    internal static string Report_Title_LatAcc => Get("Report_Title_LatAcc");
    internal static string Settings_AtLabel => Get("Settings_AtLabel");
    internal static string Settings_AYsmax80Label => Get("Settings_AYsmax80Label");
    internal static string Settings_AYsmax90Label => Get("Settings_AYsmax90Label");
    internal static string Settings_AYsmaxLabel => Get("Settings_AYsmaxLabel");
    internal static string Settings_AYsmaxLabel1 => Get("Settings_AYsmaxLabel1");
    internal static string Settings_ChannelLabel => Get("Settings_ChannelLabel");
    internal static string Settings_EndConditionsTitle => Get("Settings_EndConditionsTitle");
    internal static string Settings_EndOfTestGateCaption => Get("Settings_EndOfTestGateCaption");
    internal static string Settings_EndOnLabel => Get("Settings_EndOnLabel");
    internal static string Settings_FallingCaption => Get("Settings_FallingCaption");
    internal static string Settings_FinishGateCaption => Get("Settings_FinishGateCaption");
    internal static string Settings_LoadLaneCaption => Get("Settings_LoadLaneCaption");
    internal static string Settings_OrLabel => Get("Settings_OrLabel");
    internal static string Settings_RisingCaption => Get("Settings_RisingCaption");
    internal static string Settings_StartConditionsTitle => Get("Settings_StartConditionsTitle");
    internal static string Settings_StartGateCaption => Get("Settings_StartGateCaption");
    internal static string Settings_StartOfCurveGateCaption => Get("Settings_StartOfCurveGateCaption");
    internal static string Settings_StartOfTestGateCaption => Get("Settings_StartOfTestGateCaption");
    internal static string Settings_StartOnLabel => Get("Settings_StartOnLabel");
    internal static string Settings_TestLanesTitle => Get("Settings_TestLanesTitle");
    internal static string Settings_TestParametersTitle => Get("Settings_TestParametersTitle");
    internal static string Settings_ThresholdOffValueLabel => Get("Settings_ThresholdOffValueLabel");
    internal static string Settings_ThresholdOnValueLabel => Get("Settings_ThresholdOnValueLabel");
    internal static string Settings_ThresholdWhenLabel => Get("Settings_ThresholdWhenLabel");
    internal static string Settings_VsmaxLabel => Get("Settings_VsmaxLabel");
    internal static string Settings_VsminLabel => Get("Settings_VsminLabel");
  }
}
