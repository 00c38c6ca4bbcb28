/*
 * Declares attributes that tag enums, methods, properties or fields with a unit of measure from
 * AllSettings.EMeasure. MeasureAttribute stores the unit, and each sealed subclass passes one
 * fixed member to the base constructor, so it can be applied without arguments. Code that reads
 * the attribute gets the unit from Value. Two further attributes carry only an integer id.
 */
using System;

namespace PelbeRex
{
    /// <summary>
    /// Derived attribute classes inherit this AttributeUsage, so every subclass here is limited to
    /// the same four targets and, by default, to one instance of a given attribute type per member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class MeasureAttribute : Attribute
    {
        public MeasureAttribute(AllSettings.EMeasure measure)
        {
            this.Value = measure;
        }

        /// <summary>
        /// Set only in the constructor, so the unit cannot change once the attribute exists.
        /// </summary>
        public AllSettings.EMeasure Value { get; private set; }
    }

    /// <summary>
    /// Each subclass below is sealed and only forwards one EMeasure member to the base constructor.
    /// </summary>
    public sealed class AccDecAttribute : MeasureAttribute
    {
        public AccDecAttribute() : base(AllSettings.EMeasure.AccDec) { }
    }

    public sealed class AccelerationAttribute : MeasureAttribute
    {
        /// <summary>
        /// Passes EMeasure.AccDec, the same value as AccDecAttribute, so any code that reads Value
        /// treats the two alike.
        /// </summary>
        public AccelerationAttribute() : base(AllSettings.EMeasure.AccDec) { }
    }

    public sealed class AccDecInAngleAttribute : MeasureAttribute
    {
        public AccDecInAngleAttribute() : base(AllSettings.EMeasure.AccDecInAngle) { }
    }

    public sealed class AngleAttribute : MeasureAttribute
    {
        public AngleAttribute() : base(AllSettings.EMeasure.Angle) { }
    }

    public sealed class BaudRateAttribute : MeasureAttribute
    {
        public BaudRateAttribute() : base(AllSettings.EMeasure.BaudRate) { }
    }

    /// <summary>
    /// Lacks the Attribute suffix, so it is applied by its full name, [DegreeInCelsius].
    /// </summary>
    public sealed class DegreeInCelsius : MeasureAttribute
    {
        public DegreeInCelsius() : base(AllSettings.EMeasure.DegreeInCelsius) { }
    }

    public sealed class FrequencyAttribute : MeasureAttribute
    {
        public FrequencyAttribute() : base(AllSettings.EMeasure.Frequency) { }
    }

    public sealed class LengthAttribute : MeasureAttribute
    {
        public LengthAttribute() : base(AllSettings.EMeasure.Length) { }
    }

    public sealed class PercentAttribute : MeasureAttribute
    {
        public PercentAttribute() : base(AllSettings.EMeasure.Percent) { }
    }

    public sealed class PowerAttribute : MeasureAttribute
    {
        public PowerAttribute() : base(AllSettings.EMeasure.Power) { }
    }

    public sealed class PressureAttribute : MeasureAttribute
    {
        public PressureAttribute() : base(AllSettings.EMeasure.Pressure) { }
    }

    public sealed class PressureInMilliAttribute : MeasureAttribute
    {
        public PressureInMilliAttribute() : base(AllSettings.EMeasure.PressureInMilli) { }
    }

    public sealed class SpeedAttribute : MeasureAttribute
    {
        public SpeedAttribute() : base(AllSettings.EMeasure.Speed) { }
    }

    public sealed class SpeedInAngleAttribute : MeasureAttribute
    {
        public SpeedInAngleAttribute() : base(AllSettings.EMeasure.SpeedInAngle) { }
    }

    public sealed class SpeedInMAttribute : MeasureAttribute
    {
        public SpeedInMAttribute() : base(AllSettings.EMeasure.SpeedInM) { }
    }

    public sealed class StorageInGBAttribute : MeasureAttribute
    {
        public StorageInGBAttribute() : base(AllSettings.EMeasure.StorageInGB) { }
    }

    public sealed class TimeInHrsAttribute : MeasureAttribute
    {
        public TimeInHrsAttribute() : base(AllSettings.EMeasure.TimeInH) { }
    }

    public sealed class TimeInMinAttribute : MeasureAttribute
    {
        public TimeInMinAttribute() : base(AllSettings.EMeasure.TimeInMin) { }
    }
    
    public sealed class TimeInMSAttribute : MeasureAttribute
    {
        public TimeInMSAttribute() : base(AllSettings.EMeasure.TimeInMS) { }
    }

    public sealed class TimeInSAttribute : MeasureAttribute
    {
        public TimeInSAttribute() : base(AllSettings.EMeasure.TimeInS) { }
    }

    public sealed class VoltageAttribute : MeasureAttribute
    {
        public VoltageAttribute() : base(AllSettings.EMeasure.Voltage) { }
    }

    public sealed class VoltageInmVAttribute : MeasureAttribute
    {
        public VoltageInmVAttribute() : base(AllSettings.EMeasure.VoltageInmV) { }
    }

    /// <summary>
    /// Not a MeasureAttribute and declares no AttributeUsage, so it may go on any target; it only
    /// stores the integer id passed in, exposed as StrID.
    /// </summary>
    public sealed class LTTPFieldIdAttribute : Attribute
    {
        public LTTPFieldIdAttribute(int id)
        {
            StrID = id;
        }

        public int StrID { get; private set; }
    }

    /// <summary>
    /// Same shape as LTTPFieldIdAttribute: an integer id stored once in StrID.
    /// </summary>
    public sealed class LTTParamIdAttribute : Attribute
    {
        public LTTParamIdAttribute(int id)
        {
            StrID = id;
        }

        public int StrID { get; private set; }
    }
}
