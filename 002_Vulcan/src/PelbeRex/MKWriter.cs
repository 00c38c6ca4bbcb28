/*
 * Turns machine, axis, technology and PLC option settings into text configuration files for a
 * motion controller, with one padded "KEY value;" line per EMKKey. The constructor makes one pass
 * over the axis list to find the pallet and focus axis indices and to build a software-limit bit
 * mask. Save then walks every EMKKey in declaration order and formats a value for each key from
 * the four settings objects. The nested GetIds helper builds the per-bus axis id lists and uses
 * the mIds field as scratch space, clearing it after each call. Every key except
 * MK_AXIS_DRIVE_HOMING_MODE goes to the file named by the caller; that key goes to Lib.MK2Path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using CAMLib;
using static Vulcan.Extensions;

namespace PelbeRex
{
    /// <summary>
    /// Keeps the axis list by reference, so Save reads whatever it holds when Save runs. The
    /// pallet, focus and software-limit values are different: the constructor computes them once.
    /// Changing the axis list between construction and Save can therefore leave those values out of
    /// step with the per-axis arrays.
    /// </summary>
    public class MKWriter
    {
        private MachineSettings mMacSettings;
        /// <summary>
        /// The order of this list is the slot order of every per-axis array that Save writes: the
        /// i-th entry fills position i.
        /// </summary>
        private List<AxisSettings> mAxisSettings;
        private TechnologySettings mTechSettings;
        private PLCOptions mPLCOptions;
        /// <summary>
        /// Scratch pairs of (position in mAxisSettings, bus address or sync connection). Each
        /// GetIds call fills these pairs and then empties them.
        /// </summary>
        private List<Tuple<int, int>> mIds = new List<Tuple<int, int>>();
        /// <summary>
        /// Holds the AxisNameWithIdx of the axis named Pallet1, and the next fields hold Pallet2,
        /// Focus1 and Focus2. Each value stays 0 when no such axis exists. When a name appears on
        /// two axes, the later axis in the list wins.
        /// </summary>
        private int mPalletIdx = 0;
        /// <summary>
        /// Bit n is set when the axis whose AxisNameWithIdx is n has software limits switched on.
        /// The value -1 means no axis has them. Example: active limits on indices 0 and 3 give 1 +
        /// 8 = 9.
        /// </summary>
        private int mSoftwareLimitActive = -1;
        private int mPalletIdx2 = 0;
        private int mFocusIdx1 = 0;
        private int mFocusIdx2 = 0;

        /// <summary>
        /// Stores the settings and scans the axes once. The name checks compare against the enum
        /// member's name string with ordinary string equality, so AxisName must match that name
        /// exactly, including case.
        /// </summary>
        public MKWriter(MachineSettings macSettings, List<AxisSettings> axisSettings, TechnologySettings techSettings, PLCOptions plcOptions)
        {
            mMacSettings = macSettings;
            mAxisSettings = axisSettings;
            foreach (var item in mAxisSettings)
            {
                if (item.AxisName == AxisSettings.EAxisName.Pallet1.ToString())
                {
                    mPalletIdx = item.AxisNameWithIdx;
                }
                else if (item.AxisName == AxisSettings.EAxisName.Pallet2.ToString())
                {
                    mPalletIdx2 = item.AxisNameWithIdx;
                }
                else if (item.AxisName == AxisSettings.EAxisName.Focus1.ToString())
                {
                    mFocusIdx1 = item.AxisNameWithIdx;
                }
                else if (item.AxisName == AxisSettings.EAxisName.Focus2.ToString())
                {
                    mFocusIdx2 = item.AxisNameWithIdx;
                }

                if (item.SoftwareLimitActive)
                {
                    // The first active axis moves the mask from -1 to 0 before its bit is added.
                    // As a result, -1 survives only when no axis is active.
                    if (mSoftwareLimitActive == -1)
                        mSoftwareLimitActive = 0;

                    // Math.Pow works in double and the result is cast back to int, so index 5 adds
                    // 32.
                    mSoftwareLimitActive += (int)Math.Pow(2, item.AxisNameWithIdx);
                }
            }
            mTechSettings = techSettings;
            mPLCOptions = plcOptions;
        }

        /// <summary>
        /// Builds every line in memory first and then writes both files with File.WriteAllLines,
        /// which replaces any existing content. machineSettings gets one line per key except
        /// MK_AXIS_DRIVE_HOMING_MODE, which goes to driveSettings.
        /// </summary>
        public void Save(string fileName)
        {
            // The controller reads numbers with a dot decimal separator, whatever the user's culture.
            var culture = CultureInfo.CurrentCulture;
            // Keeps the previous culture in the local above and switches the thread's current
            // culture. The previous culture is only put back after every value has been formatted.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            List<string> machineSettings = new();
            List<string> driveSettings = new();

            // Enum.GetNames lists members in value order. EMKKey declares no explicit values, so
            // value order is declaration order, and that order decides the line order in the file.
            var keys = Enum.GetNames(typeof(EMKKey)).Select(a => (EMKKey)Enum.Parse(typeof(EMKKey), a));
            // Takes the length of the longest key name. Each key is padded to this length plus
            // two, so all values start in one column. Example: a key 10 characters shorter than
            // the longest gets 12 spaces after it.
            var maxKeyWidth = Enum.GetNames(typeof(EMKKey)).Max(a => a.Length);

            // Builds the list of axis positions for one bus type, with count entries. A slot holds
            // the position in mAxisSettings of the axis whose bus address or sync connection
            // belongs to that slot, or -1 when no axis does. mIds is rebuilt at the start and
            // emptied at the end, so calls do not depend on each other or on their order.
            List<int> GetIds(AxisSettings.EAxisAddress type, int count)
            {
                int axisIdx = 0;
                foreach (var axis in mAxisSettings)
                {
                    // Every axis is recorded, so Item1 always equals the axis's position in
                    // mAxisSettings. Axes on another bus are stored with -1 as their id, so they
                    // can never answer a lookup by a real id below.
                    bool thisType = axis.AxisConnection == type;
                    mIds.Add(new Tuple<int, int>(axisIdx, thisType ? axis.AxisAddress : -1));
                    // An axis of this type with a sync connection is recorded a second time under
                    // that id. The sync id then maps back to the same axis position.
                    if (thisType && axis.SyncConnection != -1)
                        mIds.Add(new Tuple<int, int>(axisIdx, axis.SyncConnection));
                    axisIdx++;
                }

                // Only axes on this bus take part in the slot layout. Sorting by address means
                // that when two axes share an address, FirstOrDefault below takes the one earlier
                // in address order.
                List<AxisSettings> axes = mAxisSettings.Where(a => a.AxisConnection == type).OrderBy(a => a.AxisAddress).ToList();
                var ids = new List<int>();
                if (axes.Count == 0)
                {
                    // With no axis on this bus the result is count copies of -1, for example 64
                    // for EtherCAT or 32 for CAN.
                    ids = Vulcan.Extensions.Generate(count).Select(a => -1).ToList();
                }
                else
                {
                    // Produces one candidate per generated value a, with Generate called on the
                    // highest address plus one. The candidate holds the address of the axis whose
                    // AxisAddress minus one equals a, or -1 if there is none. So address 1 answers
                    // a = 0 and address 3 answers a = 2.
                    var tmpIDS1 = Vulcan.Extensions.Generate(axes.Max(a => a.AxisAddress) + 1).Select(a =>
                    {
                        var axisExists = axes.FirstOrDefault(big => big.AxisAddress - 1 == a);
                        if (axisExists == null)
                            return -1;
                        return axisExists.AxisAddress;
                    });

                    List<int> newIds = tmpIDS1.ToList();

                    // Builds the same layout from SyncConnection. If every axis has -1 there, the
                    // argument to Generate is 0.
                    var tmpIDS2 = Vulcan.Extensions.Generate(axes.Max(a => a.SyncConnection) + 1).Select(a =>
                    {
                        var axisExists = axes.FirstOrDefault(big => big.SyncConnection - 1 == a);
                        if (axisExists == null)
                            return -1;
                        return axisExists.SyncConnection;
                    });

                    List<int> additionalIds = tmpIDS2.ToList();

                    var count0 = additionalIds.Count;
                    // When sync connections reach past the highest address, newIds is widened to
                    // count0 entries, with -1 as the filler. This lets the merge loop below write
                    // into those positions.
                    if (count0 > 0 && newIds.Count < count0)
                        newIds = Vulcan.Extensions.ToList(newIds, count0, -1);

                    // Merges position by position: a sync entry replaces the address entry at the
                    // same index, and a -1 sync entry leaves the address entry as it is.
                    for (int i = 0; i < count0; i++)
                    {
                        var additionalIdx = additionalIds[i];
                        if (additionalIdx != -1)
                        {
                            newIds[i] = additionalIdx;
                        }
                    }

                    // Turns each id into an axis position through the first mIds pair with that
                    // id, then brings the list to count entries with -1. Example: axes at
                    // positions 0 and 2 on this bus, with addresses 1 and 2, give the pairs (0,1),
                    // (1,-1), (2,2). Ids 1 and 2 then map to 0 and 2.
                    ids = Vulcan.Extensions.ToList(newIds.Select(a => { if (a != -1) return mIds.First(x => x.Item2 == a).Item1; return -1; }), count, -1);

                }
                // First returns the earliest match. Without this clear, pairs left over from an
                // earlier bus type could shadow the axes of the next one.
                mIds.Clear();
                return ids;
            }

            // Shared by the four MK_TECH_CUSTOM_PARAMETERS cases.
            var laserSettings = mTechSettings.LaserTechSettings;

            // Makes one pass per key. Each case sets val, or val2 for the drive file, and the
            // common code after the switch writes the machine-file line.
            foreach (var key in keys)
            {
                // A key with no case below keeps this empty value and is still written: the padded
                // key followed directly by ';'.
                string val = "";
                string val2 = ""; //Use for drive settings (second file)
                // Only the drive-settings case clears this flag. That case writes its own line and
                // must not appear in the machine file as well.
                bool isMachSettings = true;
                switch (key)
                {
                    case EMKKey.MK_CFG_AXIS_EMULATION:
                        val = $"{mMacSettings.AxisEmulation}";
                        break;
                    case EMKKey.MK_CFG_PLC_EMULATION:
                        val = $"{mMacSettings.PLCEmulation}";
                        break;
                    case EMKKey.MK_CFG_LEGACY:
                        val = $"{mMacSettings.CfgLegacy}";
                        break;
                    case EMKKey.MK_DRV_ETHERCAT_AXES:
                        // Bus id lists have 64 slots for EtherCAT, virtual and analog axes and 32
                        // for CAN. GetIds decides what each slot holds.
                        val = $"{String.Join(",", GetIds(AxisSettings.EAxisAddress.EtherCATAxis, 64))}";
                        break;
                    case EMKKey.MK_DRV_CAN_AXES:
                        val = $"{String.Join(",", GetIds(AxisSettings.EAxisAddress.CANAxis, 32))}";
                        break;
                    case EMKKey.MK_DRV_VIRTUAL_AXES:
                        val = $"{String.Join(",", GetIds(AxisSettings.EAxisAddress.VirtualAxis, 64))}";
                        break;
                    case EMKKey.MK_CFG_AXIS_LETTER_ASSIGNMENT:
                        {
                            // Starts with 18 letter slots, all -1. Spindle, pallet and focus axes
                            // are skipped. Any other axis whose name parses as an EAxisName writes
                            // its AxisNameWithIdx into the slot at that member's numeric value.
                            // Names that do not parse leave no entry.
                            var letterAssignments = Vulcan.Extensions.Generate(18).Select(x => -1).ToList();

                            foreach (var curAxis in this.mAxisSettings)
                            {
                                string axisName = curAxis.AxisName;
                                if (axisName != AxisSettings.EAxisName.LPC1.ToString() &&
                                    axisName != AxisSettings.EAxisName.LPC2.ToString() &&
                                    axisName != AxisSettings.EAxisName.Pallet1.ToString() &&
                                    axisName != AxisSettings.EAxisName.Pallet2.ToString() &&
                                    axisName != AxisSettings.EAxisName.Focus1.ToString() &&
                                    axisName != AxisSettings.EAxisName.Focus2.ToString() &&
                                    Enum.TryParse(axisName, out AxisSettings.EAxisName axisIdx))
                                {
                                    letterAssignments[(int)axisIdx] = curAxis.AxisNameWithIdx;
                                }
                            }

                            val = $"{string.Join(",", letterAssignments)}";
                        }
                        break;
                    case EMKKey.MK_SPINDLE_INDEX_ASSIGNMENT:
                        {
                            // Builds six spindle slots. The first two take the AxisNameWithIdx of
                            // the LPC1 and LPC2 axes, or -1 when an axis is absent; the other four
                            // are always -1.
                            string lpc1 = "-1";
                            string lpc2 = "-1";
                            foreach (var item in mAxisSettings)
                            {
                                var lpc1Test = item.AxisName == AxisSettings.EAxisName.LPC1.ToString();
                                var isLpc2 = item.AxisName == AxisSettings.EAxisName.LPC2.ToString();
                                if (lpc1Test)
                                {
                                    lpc1 = $"{item.AxisNameWithIdx}";
                                }
                                else if (isLpc2)
                                {
                                    lpc2 = $"{item.AxisNameWithIdx}";
                                }
                                // val is assigned inside the loop, so it stays empty when the axis
                                // list is empty. Otherwise the string from the last pass, which
                                // carries both findings, is kept.
                                val = $"{lpc1},{lpc2},-1,-1,-1,-1";
                            }
                        }
                        break;

                    case EMKKey.MK_AXIS_PROPERTIES:
                        {
                            // Per-axis arrays follow one pattern. Values are taken in
                            // mAxisSettings order and brought to 64 entries by the ToList(64,
                            // fill) extension, where the second argument fills slots with no
                            // configured axis. Slot i is the i-th AxisSettings entry, not the axis
                            // whose AxisNameWithIdx is i.
                            var indices = mAxisSettings.Select(a => a.AxisProperty).ToList().ToList(64, 0);
                            val = $"{String.Join(",", indices)}";
                            break;
                        }
                    case EMKKey.MK_SPINDLE_PROPERTIES:
                        {
                            // This is a fixed six-entry value that ignores the settings.
                            val = $"1,1,1,1,1,1";
                            break;
                        }
                    case EMKKey.MK_CFG_CUSTOM_TECHNOLOGY:
                        {
                            // Text values such as this one, the presets and the server address are
                            // wrapped in double quotes exactly as they stand.
                            val = "\"" + mMacSettings.CfgCustomTech + "\"";
                            break;
                        }
                    case EMKKey.MK_CFG_PRESETS:
                        {
                            val = "\"" + mMacSettings.Presets + "\"";
                            break;
                        }
                    case EMKKey.MK_CFG_LANGUAGE_ID:
                        {
                            val = $"{mMacSettings.CfgLangId}";
                            break;
                        }
                    case EMKKey.MK_CFG_CANOPEN_BITRATE:
                        {
                            // CanOpenBitRate is already text and is written as it is, without
                            // quotes.
                            val = mMacSettings.CanOpenBitRate;
                            break;
                        }
                    case EMKKey.MK_CFG_RESUME_AFTER_ERROR:
                        {
                            val = $"{mMacSettings.ResumeAfterError}";
                            break;
                        }
                    case EMKKey.MK_CFG_ENABLE_S0T0_OFFSET:
                        {
                            val = $"{mMacSettings.EnableS0T0Offset}";
                            break;
                        }
                    case EMKKey.MK_CFG_S_INDEX_WRITE_PROTECTION:
                        {
                            val = $"{mMacSettings.CfgWriteProtection}";
                            break;
                        }
                    case EMKKey.MK_CFG_NETDISK_SERVER_IP_ADDRESS:
                        {
                            val = "\"" + mMacSettings.NetdiskServerIPAddress + "\"";
                            break;
                        }
                    case EMKKey.MK_CFG_SAVE_ORIGINS:
                        {
                            val = $"{mMacSettings.SaveOrigins}";
                            break;
                        }
                    case EMKKey.MK_CFG_USE_METRIC_UNITS:
                        {
                            val = $"{mMacSettings.UseMetricUnits}";
                            break;
                        }
                    case EMKKey.MK_CFG_RESOLUTION_METRIC:
                        {
                            val = $"{mMacSettings.ResolutionMetric}";
                            break;
                        }
                    case EMKKey.MK_CFG_RESOLUTION_INCH:
                        {
                            val = $"{mMacSettings.ResolutionInch}";
                            break;
                        }
                    case EMKKey.MK_CFG_SOFTWARE_LIMIT_MODE:
                        {
                            val = $"{mMacSettings.SoftwareLimitMode}";
                            break;
                        }
                    case EMKKey.MK_CFG_OVERRIDE_LIMIT:
                        {
                            val = $"{mMacSettings.OverrideLimit}";
                            break;
                        }
                    case EMKKey.MK_CFG_POSITION_TOLERANCE_MM:
                        {
                            // Fractional values here and below are formatted under the invariant
                            // culture set at the top of Save, so a tolerance of 0.5 is written as
                            // 0.5 and never with a comma.
                            val = $"{mMacSettings.PositionToleranceMM}";
                            break;
                        }
                    case EMKKey.MK_CFG_POSITION_TOLERANCE_DEGREE:
                        {
                            val = $"{mMacSettings.PositionToleranceDegree}";
                            break;
                        }
                    case EMKKey.MK_NC_LOOKAHEAD_CONTOUR_TOLERANCE:
                        {
                            val = $"{mMacSettings.ContourTolerance}";
                            break;
                        }
                    case EMKKey.MK_NC_LOOKAHEAD_THRESHOLD_ANGLE:
                        {
                            val = $"{mMacSettings.ThresholdAngle}";
                            break;
                        }
                    case EMKKey.MK_PATH_JERK_LIMIT_FACTOR:
                        {
                            val = $"{mMacSettings.JerkLimitFactor}";
                            break;
                        }
                    case EMKKey.MK_CFG_HANDWHEEL_FILTER_TIME:
                        {
                            val = $"{mMacSettings.HandwheelFilterTime}";
                            break;
                        }
                    case EMKKey.MK_TECH_POLAR_AXIS_COORDINATES:
                        {
                            val = $"{mMacSettings.PolarAxisCoordinates}";
                            break;
                        }
                    case EMKKey.MK_TECH_CARTESIAN_AXIS_INDEX:
                        {
                            // These fixed index lists are not read from the settings.
                            val = $"0,1,-1";
                            break;
                        }
                    case EMKKey.MK_TECH_POLAR_AXIS_INDEX:
                        {
                            val = $"0,1";
                            break;
                        }
                    case EMKKey.MK_CFG_INTERPOLATION_CYCLE_TIME:
                        {
                            val = $"{mMacSettings.InterpolationCycleTime}";
                            break;
                        }
                    case EMKKey.MK_CFG_FINE_INTERPOLATION_DIVIDER:
                        {
                            val = $"{mMacSettings.InterpolationDivider}";
                            break;
                        }
                    case EMKKey.MK_NC_MAX_CHANNELS:
                        {
                            val = $"{mMacSettings.MaxChannels}";
                            break;
                        }
                    case EMKKey.MK_CFG_PARAMETER_ARRAY_SIZE:
                        {
                            val = $"{mMacSettings.ParameterArraySize}";
                            break;
                        }
                    case EMKKey.MK_NC_LOOKAHEAD_BLOCK_COUNT:
                        {
                            val = $"{mMacSettings.BlockCount}";
                            break;
                        }
                    case EMKKey.MK_NC_PATH_REVERSE_BLOCK_COUNT:
                        {
                            val = $"{mMacSettings.ReverseBlockCount}";
                            break;
                        }
                    case EMKKey.MK_AXIS_INCREMENTS_PER_DISTANCE:
                        {
                            // Slots beyond the configured axes default to 40000 increments.
                            var values = this.mAxisSettings.Select(a => a.IncrementsPerDistance).ToList().ToList(64, 40000);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_DISTANCE:
                        {
                            // Unconfigured slots default to a distance of 10.
                            var values = this.mAxisSettings.Select(a => a.Distance).ToList().ToList(64, 10);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_DIGITAL_INPUT_ASSIGNMENT:
                        {
                            // Every one of the 64 slots is the constant 1234, whatever axes exist.
                            var indices = Vulcan.Extensions.Generate(64).Select(a => 1234).ToList();
                            val = $"{String.Join(",", indices)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_ENCODER_FAULT_DETECT_US:
                        {
                            var values = this.mAxisSettings.Select(a => a.EncoderFaultDetectUS).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_ENCODER_MONITORING_UA0:
                        {
                            var values = this.mAxisSettings.Select(a => a.EncoderMonitoringUA0).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_ENCODER_MONITORING_UA1_UA2:
                        {
                            var values = this.mAxisSettings.Select(a => a.EncoderMonitoringUA1UA2).ToList().ToList(64, 1);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_DRV_ANALOG_AXES:
                        {
                            // Analog axes use the same GetIds layout as the other buses, with 64
                            // slots.
                            val = $"{String.Join(",", GetIds(AxisSettings.EAxisAddress.AnalogAxis, 64))}";
                            break;
                        }
                    case EMKKey.MK_AXIS_ABSOLUTE_ENCODER_CONFIG:
                        {
                            // All 64 slots are 0, independent of the axis list.
                            var indices = Vulcan.Extensions.Generate(64).Select(a => 0).ToList();
                            val = $"{String.Join(",", indices)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_LAG_DISTANCE_ERROR_LIMIT:
                        {
                            // Unconfigured slots get 10 here, while the lag count limit below uses
                            // 1.
                            var values = this.mAxisSettings.Select(a => a.LagDistanceErrorLimit).ToList().ToList(64, 10);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_LAG_COUNT_ERROR_LIMIT:
                        {
                            var values = this.mAxisSettings.Select(a => a.LagCountErrorLimit).ToList().ToList(64, 1);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_ANALOG_OFFSET_COMPENSATION:
                        {
                            var values = this.mAxisSettings.Select(a => a.AnalogOffsetCompensation).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_ANALOG_QUICKSTOP_TIME:
                        {
                            var values = this.mAxisSettings.Select(a => a.AnalogQuickStopTime).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_POSITION_CONTROLLER_KP:
                        {
                            var values = this.mAxisSettings.Select(a => a.PositionControllerKP).ToList().ToList(64, 1);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_POSITION_CONTROLLER_KF:
                        {
                            var values = this.mAxisSettings.Select(a => a.PositionControllerKF).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_POSITION_CONTROLLER_KB:
                        {
                            var values = this.mAxisSettings.Select(a => a.PositionControllerKB).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_POSITION_CONTROLLER_TV:
                        {
                            var values = this.mAxisSettings.Select(a => a.PositionControllerTV).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_POSITION_CONTROLLER_TN:
                        {
                            var values = this.mAxisSettings.Select(a => a.PositionControllerTN).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HOMING_VELOCITY2:
                        {
                            var values = this.mAxisSettings.Select(a => a.HomingVelocity2).ToList().ToList(64, 1);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HOMING_ACCELERATION2:
                        {
                            // Fill values differ from key to key. Here the filler is 0.5, written
                            // with a dot under the invariant culture.
                            var values = this.mAxisSettings.Select(a => a.HomingAcceleration2).ToList().ToList(64, 0.5);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_SCALING_FACTOR:
                        {
                            // Scaling is 1 for all 64 slots and is not read from the axes.
                            var scaling = Vulcan.Extensions.Generate(64).Select(a => 1).ToList();
                            val = $"{String.Join(",", scaling)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HANDWHEEL_ASSIGNMENT:
                        {
                            var values = this.mAxisSettings.Select(a => a.HandwheelAssignment).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HANDWHEEL_FACTOR:
                        {
                            var values = this.mAxisSettings.Select(a => a.HandwheelFactor).ToList().ToList(64, 1);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HOMING_OFFSET:
                        {
                            var values = this.mAxisSettings.Select(a => a.HomingOffset).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_SYNCHRONOUS_OFFSET:
                        {
                            var values = this.mAxisSettings.Select(a => a.SynchronousOffset).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_BACKLASH_COMPENSATION:
                        {
                            var values = this.mAxisSettings.Select(a => a.BacklashCompensation).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_EXACT_STOP_LAG_WINDOW:
                        {
                            // Unconfigured slots get 0.001. Exactly how the number appears depends
                            // on double formatting, not on any format string here.
                            var values = this.mAxisSettings.Select(a => a.ExactStopLagWindow).ToList().ToList(64, 0.001);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_EXACT_STOP_TIME_WINDOW:
                        {
                            var values = this.mAxisSettings.Select(a => a.ExactStopTimeWindow).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_SYNCHRONOUS_POSITION_DEVIATION:
                        {
                            var values = this.mAxisSettings.Select(a => a.SynchronousPositionDeviation).ToList().ToList(64, 10);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_SOFTWARE_LIMIT_NEGATIVE:
                        {
                            // Unused slots get -10000 here and +10000 in the positive list below,
                            // so the two lists stay paired slot by slot.
                            var values = this.mAxisSettings.Select(a => a.SoftwareLimitNegative).ToList().ToList(64, -10000);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_SOFTWARE_LIMIT_POSITIVE:
                        {
                            var values = this.mAxisSettings.Select(a => a.SoftwareLimitPositive).ToList().ToList(64, 10000);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_DEAD_TIME_COMPENSATION:
                        {
                            // All 64 slots are 0.
                            var sizes = Vulcan.Extensions.Generate(64).Select(a => 0).ToList();
                            val = $"{String.Join(",", sizes)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_POSITION_CONTROLLER_MODE:
                        {
                            // Unconfigured slots default to mode 2.
                            var values = this.mAxisSettings.Select(a => a.PositionControllerMode).ToList().ToList(64, 2);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_INTERPOLATION_FILTER_TIME:
                        {
                            // The filler 0.050 is a double, so it is written as 0.05.
                            var values = this.mAxisSettings.Select(a => a.InterpolationFilterTime).ToList().ToList(64, 0.050);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HOMING_MODE:
                        {
                            // Enum-typed settings are cast to int, so the numeric value is written
                            // instead of the member name. The same applies to the homing direction
                            // below.
                            var values = this.mAxisSettings.Select(a => (int)a.HomingMode).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HOMING_DIRECTION_AND_SEQUENCE:
                        {
                            var values = this.mAxisSettings.Select(a => (int)a.HomingDirectionAndSequence).ToList().ToList(64, 0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HOMING_VELOCITY1:
                        {
                            // Unconfigured slots default to 2.5 for the first homing velocity and
                            // 1.0 for the first homing acceleration below.
                            var values = this.mAxisSettings.Select(a => a.HomingVelocity1).ToList().ToList(64, 2.5);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_HOMING_ACCELERATION1:
                        {
                            var values = this.mAxisSettings.Select(a => a.HomingAcceleration1).ToList().ToList(64, 1.0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_MODAL_VELOCITY:
                        {
                            var values = this.mAxisSettings.Select(a => a.ModalVelocity).ToList().ToList(64, 10);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_VELOCITY:
                        {
                            var values = this.mAxisSettings.Select(a => a.Velocity).ToList().ToList(64, 10);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_ACCELERATION:
                        {
                            var values = this.mAxisSettings.Select(a => a.Acceleration).ToList().ToList(64, 1.0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_DECELERATION:
                        {
                            var values = this.mAxisSettings.Select(a => a.Deceleration).ToList().ToList(64, 1.0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_AXIS_RAMP_TIME:
                        {
                            var values = this.mAxisSettings.Select(a => a.RampTime).ToList().ToList(64, 0.0);
                            val = $"{String.Join(",", values)}";
                            break;
                        }
                    case EMKKey.MK_SPINDLE_SPEED:
                        {
                            // The first two entries are the MaxLaserPower of the LPC1 and LPC2
                            // axes, or 6000 when an axis is absent, and the other four are fixed
                            // at 6000. As in the index assignment, val is only set inside the
                            // loop.
                            double lpc1 = 6000;
                            double lpc2 = 6000;
                            foreach (var item in mAxisSettings)
                            {
                                var lpc1Test = item.AxisName == AxisSettings.EAxisName.LPC1.ToString();
                                var isLpc2 = item.AxisName == AxisSettings.EAxisName.LPC2.ToString();
                                if (lpc1Test)
                                {
                                    lpc1 = item.MaxLaserPower;
                                }
                                else if (isLpc2)
                                {
                                    lpc2 = item.MaxLaserPower;
                                }
                                val = $"{lpc1},{lpc2},6000,6000,6000,6000";
                            }
                            break;
                        }
                    case EMKKey.MK_PATH_VELOCITY:
                        {
                            // Path-level values come from the machine settings, not from any axis.
                            val = $"{mMacSettings.Velocity}";
                            break;
                        }
                    case EMKKey.MK_PATH_ACCELERATION:
                        {
                            val = $"{mMacSettings.Acceleration}";
                            break;
                        }
                    case EMKKey.MK_PATH_DECELERATION:
                        {
                            val = $"{mMacSettings.Deceleration}";
                            break;
                        }
                    case EMKKey.MK_PATH_RAMP_TIME:
                        {
                            val = $"{mMacSettings.RampTime}";
                            break;
                        }
                    case EMKKey.MK_CFG_QUICKSTOP_TIME:
                        {
                            val = $"{mMacSettings.QuickStopTime}";
                            break;
                        }
                    case EMKKey.MK_CFG_CREEP_SPEED_VELOCITY:
                        {
                            val = $"{mMacSettings.CreepSpeedVelocity}";
                            break;
                        }
                    case EMKKey.MK_TECH_ANALOG_MEASUREMENT_SCALING:
                        {
                            var tech = mTechSettings.AnalogMeasurementScaling;
                            // string.Join over a one-element array returns that element unchanged.
                            // The value is therefore just the 16 channel values, Channel0 through
                            // Channel15, separated by commas.
                            val = string.Join(",", new[] { $"{tech.Channel0},{tech.Channel1},{tech.Channel2},{tech.Channel3},{tech.Channel4},{tech.Channel5},{tech.Channel6},{tech.Channel7},{tech.Channel8},{tech.Channel9},{tech.Channel10},{tech.Channel11},{tech.Channel12},{tech.Channel13},{tech.Channel14},{tech.Channel15}" });
                            break;
                        }

                    case EMKKey.MK_TECH_M_FUNCTION_SUB_PROGRAM_TABLE:
                        {
                            var tech = mTechSettings.MFunctionSettings;
                            // Writes 32 entries, MNumber0 through MNumber31, in that order.
                            val = string.Join(",", new[] { $"{tech.MNumber0},{tech.MNumber1},{tech.MNumber2},{tech.MNumber3},{tech.MNumber4},{tech.MNumber5},{tech.MNumber6},{tech.MNumber7},{tech.MNumber8},{tech.MNumber9},{tech.MNumber10},{tech.MNumber11},{tech.MNumber12},{tech.MNumber13},{tech.MNumber14},{tech.MNumber15},{tech.MNumber16},{tech.MNumber17},{tech.MNumber18},{tech.MNumber19},{tech.MNumber20},{tech.MNumber21},{tech.MNumber22},{tech.MNumber23},{tech.MNumber24},{tech.MNumber25},{tech.MNumber26},{tech.MNumber27},{tech.MNumber28},{tech.MNumber29},{tech.MNumber30},{tech.MNumber31}" });
                            break;
                        }
                    case EMKKey.MK_TECH_TANGENTIAL_ANGLE_OFFSET:
                        {
                            val = $"{mMacSettings.AngleOffset}";
                            break;
                        }
                    case EMKKey.MK_TECH_CUTTING_DWELL_TIME:
                        {
                            // The dwell time is always written as 0.
                            val = $"{0}";
                            break;
                        }
                    case EMKKey.MK_TECH_TANGENTIAL_THRESHOLD_ANGLE:
                        {
                            val = $"{mMacSettings.TangentThresholdAngle}";
                            break;
                        }
                    case EMKKey.MK_TECH_X_ANGLE:
                        {
                            val = $"{mMacSettings.XAngle}";
                            break;
                        }
                    case EMKKey.MK_TECH_THREADING_VELOCITY:
                        {
                            val = $"{mMacSettings.ThreadingVelocity}";
                            break;
                        }
                    case EMKKey.MK_TECH_SPINDLE_SPEED_GEAR_STAGE1:
                        {
                            // Uses the same layout as MK_SPINDLE_SPEED but takes AveragePower for
                            // the two LPC entries.
                            double lpc1 = 6000;
                            double lpc2 = 6000;
                            foreach (var item in mAxisSettings)
                            {
                                var lpc1Test = item.AxisName == AxisSettings.EAxisName.LPC1.ToString();
                                var isLpc2 = item.AxisName == AxisSettings.EAxisName.LPC2.ToString();
                                if (lpc1Test)
                                {
                                    lpc1 = item.AveragePower;
                                }
                                else if (isLpc2)
                                {
                                    lpc2 = item.AveragePower;
                                }
                                val = $"{lpc1},{lpc2},6000,6000,6000,6000";
                            }
                            break;
                        }

                    case EMKKey.MK_TECH_SPINDLE_SPEED_GEAR_STAGE2:
                        {
                            // Gear stages 2 and 3 are fixed lists of six 6000 values.
                            val = $"{6000},{6000},{6000},{6000},{6000},{6000}";
                            break;
                        }
                    case EMKKey.MK_TECH_SPINDLE_SPEED_GEAR_STAGE3:
                        {
                            val = $"{6000},{6000},{6000},{6000},{6000},{6000}";
                            break;
                        }
                    case EMKKey.MK_TECH_SPINDLE_SPEED_MAX:
                        {
                            // The maximum speed list begins with 4000 instead of 6000 and is not
                            // read from the axes.
                            val = $"{4000},{6000},{6000},{6000},{6000},{6000}";
                            break;
                        }
                    case EMKKey.MK_TECH_SPINDLE_SPEED_MIN:
                        {
                            // The minimum speed is 0 for all six spindles.
                            val = $"{0},{0},{0},{0},{0},{0}";
                            break;
                        }
                    case EMKKey.MK_TECH_CUSTOM_PARAMETERS1:
                        {
                            // Each of the four custom parameter keys carries ten laser technology
                            // values. Only their position in the list tells them apart, so the
                            // order of the interpolated fields is the format.
                            val = string.Join(",", new[] { $"{laserSettings.XAxisParkPos},{laserSettings.YAxisParkPos},{laserSettings.TestRunFeedrate},{laserSettings.FrogJumpAdjustDistance},{laserSettings.FrogJumpAdjustTime},{laserSettings.ContourEndControlTimeOff},{laserSettings.ContourEndParameterTimeOff},{laserSettings.DelayBeforeStartOfCut},{laserSettings.DelayAfterEndOfCut},{laserSettings.LaserStartDelay}" });
                            break;
                        }
                    case EMKKey.MK_TECH_CUSTOM_PARAMETERS2:
                        {
                            val = string.Join(",", new[] { $"{laserSettings.HighPressureValve},{laserSettings.LowPressureValve},{laserSettings.GasPressureDifferenceToGenerateError},{laserSettings.HighPressureToCleanKerf},{laserSettings.FocusRefVoltage},{laserSettings.FocusOffsetVoltage},{laserSettings.ContourLengthForNozzleCleaning},{laserSettings.HeightControlSensorGain},{laserSettings.HeightControlRetractSpeed},{laserSettings.CollisionDelayTime}" });
                            break;
                        }
                    case EMKKey.MK_TECH_CUSTOM_PARAMETERS3:
                        {
                            val = string.Join(",", new[] { $"{laserSettings.GasIdlePurgePressure},{laserSettings.ZaxisNegativeLimit},{laserSettings.ExhaustLagTimeToStop},{laserSettings.MinDistanceBetweenGantries},{laserSettings.TandemMaximumMachineStroke},{laserSettings.GasIdlePurgeTime},{laserSettings.GasPurgePressureBeforeStartOfPgm},{laserSettings.GasPurgeTimeBeforeStartOfPgm},{laserSettings.ZAxisParkPosition},{laserSettings.XAxisLimitValueForNozzleCleaning}" });
                            break;
                        }
                    case EMKKey.MK_TECH_CUSTOM_PARAMETERS4:
                        {
                            // HeightSensorFreqMonitor is cast to int so that its numeric value is
                            // written.
                            val = string.Join(",", new[] { $"{laserSettings.PiercingSensorDelayTime},{(int)laserSettings.HeightSensorFreqMonitor},{laserSettings.Param3},{laserSettings.Param4},{laserSettings.Param5},{laserSettings.Param6},{laserSettings.Param7},{laserSettings.Param8},{laserSettings.Param9},{laserSettings.Param10}" });
                            break;
                        }
                    case EMKKey.MK_TECH_PLC_CUSTOM_PARAMETERS:
                        {
                            // Packs PLC options into integers. Each option goes through
                            // Convert.ToInt32 and is multiplied by a power-of-two weight. Example:
                            // with only AutoFocusActive and HighPeakPower true, features = 1 + 4 =
                            // 5. The two valve terms count as set when the valve uses CurrentCtrl.
                            var features = Convert.ToInt32(mPLCOptions.AutoFocusActive) + Convert.ToInt32(mPLCOptions.HCCAlibrationOnExtPlate) * 2 +
                                          Convert.ToInt32(mPLCOptions.HighPeakPower) * 4 + Convert.ToInt32(mPLCOptions.HC2StepsPosGrt9mmMeasRngEq20mm) * 8 +
                                          Convert.ToInt32(mPLCOptions.HighPressureValve == PLCOptions.EControl.CurrentCtrl) * 16 + Convert.ToInt32(mPLCOptions.LowPressureValve == PLCOptions.EControl.CurrentCtrl) * 32 +
                                          Convert.ToInt32(mPLCOptions.AdaptiveOptics) * 64 + Convert.ToInt32(mPLCOptions.NanoJoints) * 128;
                            // The second packed field covers ten options with weights 1 through
                            // 512.
                            var features2 = Convert.ToInt32(mPLCOptions.ExternalStartStop) + Convert.ToInt32(mPLCOptions.ModeSelectedViaExtKeys) * 2 +
                                            Convert.ToInt32(mPLCOptions.ZAxisDynamic) * 4 + Convert.ToInt32(mPLCOptions.ActivateExhaustSystem) * 8 +
                                            Convert.ToInt32(mPLCOptions.ActivateSheetEdgeFunction) * 16 + Convert.ToInt32(mPLCOptions.AutoLubActivate) * 32 +
                                            Convert.ToInt32(mPLCOptions.AutoChipConveyorActivate) * 64 + Convert.ToInt32(mPLCOptions.AutoExhaustActivate) * 128 +
                                            Convert.ToInt32(mPLCOptions.EnableParkPosAtPgmEnd) * 256 + Convert.ToInt32(mPLCOptions.ActivateAutoNozzleChanger) * 512;
                            // The third packed field covers eight options with weights 1 through
                            // 128.
                            var features3 = Convert.ToInt32(mPLCOptions.EStopInput) + Convert.ToInt32(mPLCOptions.FieldBusModelDevice) * 2 +
                                            Convert.ToInt32(mPLCOptions.AxisDevice) * 4 + Convert.ToInt32(mPLCOptions.ExhaustDevice) * 8 +
                                            Convert.ToInt32(mPLCOptions.HeigthControl) * 16 + Convert.ToInt32(mPLCOptions.LaserDevice) * 32 +
                                            Convert.ToInt32(mPLCOptions.NoCollisionInput) * 64 + Convert.ToInt32(mPLCOptions.BeamModeIndex) * 128;

                            // Fourth option bit field. Brush, BasedOn and StateOfPgm count as set
                            // whenever they differ from InMachine, CuttingLength and StartOfPgm.
                            var features4 = Convert.ToInt32(mPLCOptions.NozzleCleanActive) + Convert.ToInt32(mPLCOptions.HCCalibrationAfterNozzleClean) * 2 +
                                            Convert.ToInt32(mPLCOptions.XAxisLimitChange) * 4 + Convert.ToInt32(mPLCOptions.Brush != PLCOptions.EBrush.InMachine) * 8 +
                                            Convert.ToInt32(mPLCOptions.BasedOn != PLCOptions.EAutoClean.CuttingLength) * 16 + Convert.ToInt32(mPLCOptions.StateOfPgm != PLCOptions.EState.StartOfPgm) * 32;

                            // PalletLock, PalletDoor and LightBarrier are negated, so they
                            // contribute 4, 512 and 2048 when they are false.
                            var features5 = Convert.ToInt32(mPLCOptions.Pallet) + Convert.ToInt32(!mPLCOptions.PalletLock) * 4 +
                                            Convert.ToInt32(mPLCOptions.Shuttle) + Convert.ToInt32(mPLCOptions.UpDownMotion)
                                            + Convert.ToInt32(mPLCOptions.FwdRevMotion) + Convert.ToInt32(!mPLCOptions.PalletDoor) * 512 +
                                            Convert.ToInt32(mPLCOptions.SpeedControl) + Convert.ToInt32(!mPLCOptions.LightBarrier) * 2048;

                            // This field has two bits: tandem operation adds 1 and red-zone stop
                            // deactivation adds 2.
                            var features6 = Convert.ToInt32(mPLCOptions.ActivateTandemOperation) + Convert.ToInt32(mPLCOptions.DeactivateRedZoneStop) * 2;

                            // Writes one list of 32 values told apart only by position, so
                            // inserting or moving an entry shifts every later value. Counting from
                            // 0, the focus indices sit at 9 and 10, features4 at 13, Pallet2 at
                            // 14, features6 at 15, features5 at 19, Pallet1 at 20, the
                            // software-limit mask at 25, features at 27, features2 at 28 and
                            // features3 at 31.
                            val = string.Join(",", new[] { $"{mPLCOptions.Parameter0},{mPLCOptions.Parameter1},{mPLCOptions.Parameter2},{mPLCOptions.Parameter3},{mPLCOptions.Parameter4},{mPLCOptions.Parameter5},{mPLCOptions.Parameter6},{mPLCOptions.Parameter7},{mPLCOptions.Parameter8},{mFocusIdx1},{mFocusIdx2},{mPLCOptions.AccDec},{mPLCOptions.RampTime},{features4},{mPalletIdx2},{features6},{mPLCOptions.OilLubCycleTime},{mPLCOptions.GreaseLubCycleTime},{mPLCOptions.ChipConveyorTime},{features5},{mPalletIdx},{(int)mPLCOptions.LaserCutHeadType},{(int)mPLCOptions.LaserType},{mPLCOptions.DelayForStopPause},{mPLCOptions.DelayForStopAbort},{mSoftwareLimitActive},{(int)mPLCOptions.MachineOrigin},{features},{features2},{(int)mPLCOptions.JogKeys},{(int)mPLCOptions.OverrideKeys},{features3}"});
                            break;
                        }
                    case EMKKey.MK_AXIS_DRIVE_HOMING_MODE:
                        {
                            // Routes this key to the drive file. The flag stops the shared code
                            // after the switch from writing it, and the line is added here with
                            // the same padding. Unconfigured slots default to 0b100011, which is
                            // 35.
                            isMachSettings = false;
                            var indices = this.mAxisSettings.Select(a => (int)a.DriveHomingMode).ToList().ToList(64, 0b100011);
                            val2 = $"{String.Join(",", indices)}";
                            driveSettings.Add(key.ToString().PadRight(maxKeyWidth + 2, ' ') + val2 + ";");
                            break;
                        }
                }

                // Drive keys have already been added inside their own case.
                if (isMachSettings)
                    machineSettings.Add(key.ToString().PadRight(maxKeyWidth + 2, ' ') + val + ";");

            }

            // The culture is restored only after all values are formatted, because the file writes
            // below format no numbers.
            CultureInfo.CurrentCulture = culture;
            File.WriteAllLines(fileName, machineSettings);
            // Only MK_AXIS_DRIVE_HOMING_MODE reaches this list, so this file holds a single line.
            File.WriteAllLines(Lib.MK2Path, driveSettings);
        }

        /// <summary>
        /// Declaration order is the line order of the written files. Every member is written even
        /// if Save has no case for it, and the longest name here sets the padding width for all
        /// lines.
        /// </summary>
        public enum EMKKey
        {
            MK_CFG_LEGACY,
            MK_CFG_AXIS_EMULATION,
            MK_CFG_PLC_EMULATION,
            MK_CFG_CUSTOM_TECHNOLOGY,
            MK_CFG_LANGUAGE_ID,
            MK_CFG_PRESETS,
            MK_CFG_AXIS_LETTER_ASSIGNMENT,
            MK_CFG_CANOPEN_BITRATE,
            MK_CFG_INTERPOLATION_CYCLE_TIME,
            MK_CFG_FINE_INTERPOLATION_DIVIDER,
            MK_CFG_RESUME_AFTER_ERROR,
            MK_CFG_SAVE_ORIGINS,
            MK_CFG_ENABLE_S0T0_OFFSET,
            MK_CFG_S_INDEX_WRITE_PROTECTION,
            MK_CFG_USE_METRIC_UNITS,
            MK_CFG_RESOLUTION_METRIC,
            MK_CFG_RESOLUTION_INCH,
            MK_CFG_POSITION_TOLERANCE_MM,
            MK_CFG_POSITION_TOLERANCE_DEGREE,
            MK_CFG_SOFTWARE_LIMIT_MODE,
            MK_CFG_OVERRIDE_LIMIT,
            MK_CFG_QUICKSTOP_TIME,
            MK_CFG_CREEP_SPEED_VELOCITY,
            MK_CFG_HANDWHEEL_FILTER_TIME,
            MK_CFG_PARAMETER_ARRAY_SIZE,
            MK_CFG_NETDISK_SERVER_IP_ADDRESS,
            MK_DRV_ANALOG_AXES,
            MK_DRV_CAN_AXES,
            MK_DRV_ETHERCAT_AXES,
            MK_DRV_VIRTUAL_AXES,
            MK_NC_MAX_CHANNELS,
            MK_NC_LOOKAHEAD_CONTOUR_TOLERANCE,
            MK_NC_LOOKAHEAD_THRESHOLD_ANGLE,
            MK_NC_LOOKAHEAD_BLOCK_COUNT,
            MK_NC_PATH_REVERSE_BLOCK_COUNT,
            MK_AXIS_PROPERTIES,
            MK_AXIS_INCREMENTS_PER_DISTANCE,
            MK_AXIS_DISTANCE,
            MK_AXIS_ENCODER_FAULT_DETECT_US,
            MK_AXIS_ENCODER_MONITORING_UA0,
            MK_AXIS_ENCODER_MONITORING_UA1_UA2,
            MK_AXIS_ABSOLUTE_ENCODER_CONFIG,
            MK_AXIS_LAG_DISTANCE_ERROR_LIMIT,
            MK_AXIS_LAG_COUNT_ERROR_LIMIT,
            MK_AXIS_DIGITAL_INPUT_ASSIGNMENT,
            MK_AXIS_SCALING_FACTOR,
            MK_AXIS_HOMING_OFFSET,
            MK_AXIS_BACKLASH_COMPENSATION,
            MK_AXIS_EXACT_STOP_LAG_WINDOW,
            MK_AXIS_EXACT_STOP_TIME_WINDOW,
            MK_AXIS_SOFTWARE_LIMIT_NEGATIVE,
            MK_AXIS_SOFTWARE_LIMIT_POSITIVE,
            MK_AXIS_DEAD_TIME_COMPENSATION,
            MK_AXIS_HANDWHEEL_ASSIGNMENT,
            MK_AXIS_HANDWHEEL_FACTOR,
            MK_AXIS_SYNCHRONOUS_OFFSET,
            MK_AXIS_SYNCHRONOUS_POSITION_DEVIATION,
            MK_AXIS_ANALOG_OFFSET_COMPENSATION,
            MK_AXIS_ANALOG_QUICKSTOP_TIME,
            MK_AXIS_POSITION_CONTROLLER_MODE,
            MK_AXIS_POSITION_CONTROLLER_KP,
            MK_AXIS_POSITION_CONTROLLER_KF,
            MK_AXIS_POSITION_CONTROLLER_KB,
            MK_AXIS_POSITION_CONTROLLER_TV,
            MK_AXIS_POSITION_CONTROLLER_TN,
            MK_AXIS_HOMING_DIRECTION_AND_SEQUENCE,
            MK_AXIS_HOMING_MODE,
            MK_AXIS_HOMING_VELOCITY1,
            MK_AXIS_HOMING_ACCELERATION1,
            MK_AXIS_HOMING_VELOCITY2,
            MK_AXIS_HOMING_ACCELERATION2,
            MK_AXIS_MODAL_VELOCITY,
            MK_AXIS_VELOCITY,
            MK_AXIS_ACCELERATION,
            MK_AXIS_DECELERATION,
            MK_AXIS_RAMP_TIME,
            MK_AXIS_INTERPOLATION_FILTER_TIME,
            MK_SPINDLE_INDEX_ASSIGNMENT,
            MK_SPINDLE_PROPERTIES,
            MK_SPINDLE_SPEED,
            MK_PATH_VELOCITY,
            MK_PATH_ACCELERATION,
            MK_PATH_DECELERATION,
            MK_PATH_RAMP_TIME,
            MK_PATH_JERK_LIMIT_FACTOR,
            MK_TECH_M_FUNCTION_SUB_PROGRAM_TABLE,
            MK_TECH_CUSTOM_PARAMETERS1,
            MK_TECH_CUSTOM_PARAMETERS2,
            MK_TECH_CUSTOM_PARAMETERS3,
            MK_TECH_CUSTOM_PARAMETERS4,
            MK_TECH_ANALOG_MEASUREMENT_SCALING,
            MK_TECH_POLAR_AXIS_COORDINATES,
            MK_TECH_CARTESIAN_AXIS_INDEX,
            MK_TECH_POLAR_AXIS_INDEX,
            MK_TECH_X_ANGLE,
            MK_TECH_THREADING_VELOCITY,
            MK_TECH_SPINDLE_SPEED_GEAR_STAGE1,
            MK_TECH_SPINDLE_SPEED_GEAR_STAGE2,
            MK_TECH_SPINDLE_SPEED_GEAR_STAGE3,
            MK_TECH_SPINDLE_SPEED_MAX,
            MK_TECH_SPINDLE_SPEED_MIN,
            MK_TECH_TANGENTIAL_THRESHOLD_ANGLE,
            MK_TECH_TANGENTIAL_ANGLE_OFFSET,
            MK_TECH_CUTTING_DWELL_TIME,
            MK_TECH_PLC_CUSTOM_PARAMETERS,
            /// <summary>
            /// This last member is the one routed to the drive file instead of the machine file.
            /// </summary>
            MK_AXIS_DRIVE_HOMING_MODE,
        }
    }
}
