/*
 * Maps numeric type codes to display names through fixed arrays indexed by the code. Each lookup
 * returns the supplied default when the code is outside the array or its entry is null, so a bad
 * code never surfaces as an exception.
 */
using System;
using System.Runtime;

namespace LSTParser
{
    internal static class LstInfo
    {
        private static readonly string[]    mMachineTypenames = new[] { "Not defined", "Punching", "Combined", "Laser 2D", "Laser 3D", "Tube", "Bending"};
        /// <summary>
        /// Null entries mark codes with no name; for example GetPunchTypename(0) returns the
        /// default, while GetPunchTypename(1) returns "Round".
        /// </summary>
        private static readonly string[]    mPunchTypenames = new[]
        { null, "Round", "Rounded Rectangle", "Square", "Rectangle", "Tapping", null, "Rounded Square",
          "Oblong", "Special Punching Tool", "Center Punch", "Laser", null, "Forming", "Embossing", "Curve",
          "Radius", "Triangle", "Slotting", "Quick Forming", "Engraving", "Multi Cut", "Louver Cutting", "Beading",
          "Extrusion", "Lowering", "Separate", "Multi Shear", "Multi Bend", "Roller Cutting", "Roller Pinching", "Roller Folding",
          "Roller Beading", "Engraving", "Roller Knurling", "Calibration Tool", "Protective Tool", "Roller Deburring",
          "Deburring After Embossing" };

        private static readonly string[]    mTubeXsectionNames = new[]
        { "Round", "Rectangular", "Random profile", "Double D", "D profile", "Elliptical", "L profile",
          "U profile", "C profile", "Flat" };

        public static string GetMachineTypename(int machineTypeId, string defaultValue=null)
        {
            // A negative or too-large code throws IndexOutOfRangeException, which the catch turns
            // into the default; for example code 7 or -1 returns defaultValue.
            try
            {
                return mMachineTypenames[machineTypeId] ?? defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
        public static string GetPunchTypename(int punchTypeId, string defaultValue=null)
        {
            try
            {
                return mPunchTypenames[punchTypeId] ?? defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
        public static string GetXsectionName(int xsectionId, string defaultValue=null)
        {
            try
            {
                return mTubeXsectionNames[xsectionId] ?? defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

    }
}
