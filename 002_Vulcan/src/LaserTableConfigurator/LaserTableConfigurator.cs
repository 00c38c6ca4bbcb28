/*
 * Declares the enumerations for laser table configuration: level and field kinds, named settings,
 * and the gas, power control, contour size, focus diameter, surface treatment, film and varimode
 * choices. Several members carry Description attributes whose text can be read at runtime through
 * System.ComponentModel, and every member takes its numeric value from its position, starting at
 * 0.
 */
using System;
using System.ComponentModel;

namespace LaserTableConfigurator {
/// <summary>
/// Backed by short rather than int; Default is 0, Level1 is 1, and so on up to Level3 at 3.
/// </summary>
public enum ELevelType : short {
  Default,
  Level1,
  Level2,
  Level3,
}

public enum EFieldType : short {
  Integer,
  Boolean,
  Float,
  ContourTypes,
  GasTypes,
  /// <summary>
  /// The last three field kinds share names with the EContourTypes, EGasTypes and
  /// EPowerControlMethods enums below; PowerControlMethods has the value 5.
  /// </summary>
  PowerControlMethods,
}

public enum ESettings {
  [Description("Inner contours in CCW direction")]
  InnerCCW,
  [Description("Outer contours in CCW direction")]
  OuterCCW,
  [Description("Cool time")]
  CornerDwellTime,
  [Description("Microjoint length")]
  WirejointWidth,
  [Description("Spacing between parts")]
  PartGap,
  [Description("Stitch cut")]
  StitchCut,
  [Description("Approach length")]
  AppLength,
  [Description("Approach radius")]
  AppRadius,
  [Description("Approach angle")]
  AppAngle,
  [Description("Pierce type")]
  Pierce,
  [Description("Min distance: pierce point to polyline")]
  NoPierceZone,
  [Description("No processing required for turn angles less than degree")]
  NoCornerProcAngle,
  [Description("Minimum rounding radius")]
  CornerRoundingRadiusMin,
  [Description("Ideal rounding radius")]
  CornerRoundingRadiusIdeal,
  [Description("Minimum looping radius")]
  CornerLoopingRadiusMin,
  [Description("Ideal looping radius")]
  CornerLoopingRadiusIdeal,
}

/// <summary>
/// EGasTypes enumeration.
/// </summary>
public enum EGasTypes {
  /// <summary>
  /// Undefined is 0, so a default EGasTypes value reads as Undefined.
  /// </summary>
  Undefined,
  O2,
  N2,
  Air,
  O2LowPressure,
}

/// <summary>
/// EPowerControlMethods enumeration.
/// </summary>
public enum EPowerControlMethods {
  [Description("Power Freq Duty Const")]
  PowerFreqDutyConst,
  [Description("Power Ctrl Freq Duty Const")]
  PowerCtrlFreqDutyConst,
  [Description("Power Freq Ctrl Duty Const")]
  PowerFreqCtrlDutyConst,
  [Description("Power Duty Ctrl Freq Const")]
  PowerDutyCtrlFreqConst,
  [Description("Power Freq Const Duty Ctrl")]
  PowerFreqConstDutyCtrl,
  [Description("Power Duty Const Freq Ctrl")]
  PowerDutyConstFreqCTrl,
  [Description("Power Const Freq Duty Ctrl")]
  PowerConstFreqDutyCtrl,
  [Description("Power Freq Duty Ctrl")]
  PowerFreqDutyCtrl,
}

/// <summary>
/// EContourTypes enumeration.
/// </summary>
public enum EContourTypes {
  [Description("All contours")]
  AllContours,
  [Description("Large")]
  Large,
  [Description("Medium")]
  Medium,
  [Description("Small")]
  Small,
}

public enum EFocusDiameters {
  /// <summary>
  /// Values are positions, not sizes: OneHundredAndFifty casts to 0 and TwoHundredAndTen to 2.
  /// </summary>
  OneHundredAndFifty,
  TwoHundred,
  TwoHundredAndTen,
}

public enum ETreatment {
  None,
  ElectroGalv,
  HotDipGalv,
  Galv,
  Primered,
  Scaled,
}  

public enum EFilm {
  /// <summary>
  /// None is 0, so OneSide and TwoSides cast to 1 and 2.
  /// </summary>
  None,
  OneSide,
  TwoSides,
}

public enum EVarimode {
  Low,
  High,
}

}
