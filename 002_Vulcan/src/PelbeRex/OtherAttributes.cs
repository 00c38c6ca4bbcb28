/*
 * Declares attributes for settings members. Some carry no data and only mark a member, while
 * others store a level, numeric bounds, an order or an integer text id.
 */
using System;
using System.Runtime.CompilerServices;

namespace PelbeRex
{
    /// <summary>
    /// CommandAttribute, show parameter in command editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class CmdAttribute : Attribute
    {

    }

    /// <summary>
    /// Order in multi properties
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public sealed class OrderAttribute : Attribute
    {
        private readonly int mOrder;
        /// <summary>
        /// When applied as [Order] with no argument, the compiler fills in the source line of the
        /// attribute, so sorting by Order follows declaration order within one file.
        /// </summary>
        public OrderAttribute([CallerLineNumber] int order = 0)
        {
            mOrder = order;
        }
        public int Order { get { return mOrder; } }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class LevelAttribute : Attribute
    {
        public readonly int Level;

        /// <summary>
        /// nLevel = 0 mean readonly.
        /// </summary>
        public LevelAttribute(int nLevel)
        {
            Level = nLevel;
        }
    }

    /// <summary>
    /// Regen and Skip hold no data; only their presence on a member matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegenAttribute : Attribute
    {

    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class SkipAttribute : Attribute
    {

    }

    /// <summary>
    /// RangeAttribute, default any value
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple = true lets one member carry several Range attributes, each with its own
        /// bounds stored exactly as given.
        /// </summary>
        public readonly double Min;
        public readonly double Max;

        public RangeAttribute(double min, double max)
        {
            Min = min;
            Max = max;
        }
    }

    public sealed class GroupSettingsAttribute : Attribute
    {
        // Text ids of the axis settings groups, after the general groups 1000-1010.
        public enum EGroup { AxisMapping = 1011, Encoder, ServoPrecision, Machine, LimitSwitch, Homing, Motion, SynchronousAxisOptions, SynchronousAxis, Handwheel }

        public GroupSettingsAttribute(int id)
        {
            StrID = id;
        }

        /// <summary>
        /// Casts the enum to its text id; for example, EGroup.Homing gives 1016, since the members
        /// count up from AxisMapping = 1011.
        /// </summary>
        public GroupSettingsAttribute(EGroup group) : this((int)group) { }

        public int StrID { get; private set; }
    }


    /// <summary>
    /// Like GroupSettingsAttribute it has no AttributeUsage, so it can be applied to any target,
    /// and it keeps only the integer text id.
    /// </summary>
    public sealed class SettingsNameAttribute : Attribute
    {
        public SettingsNameAttribute(int id)
        {
            StrID = id;
        }

        public int StrID { get; private set; }
    }
}
