/*
 * Holds the program's general settings as two sub-objects, a DisplaySettings and a
 * MachineSettings, each exposed through a property tagged with a SettingsName number (1 and 2).
 * Equals reads MachineSettings on both sides and compares a fixed list of its members one by one.
 * Display takes no part in that comparison, so two instances that differ only in display settings
 * compare equal.
 */
using CAMLib;

namespace PelbeRex
{
    public class GenSettings
    {
        /// <summary>
        /// Both backing fields are created at construction, so a new instance does not start with a
        /// null sub-object. The setters do accept null, and a null MachineSettings on either side
        /// makes Equals throw.
        /// </summary>
        private DisplaySettings mDisplay = new DisplaySettings();
        [SettingsName(1)]
        public DisplaySettings Display
        { 
            get { return mDisplay; } 
            set { mDisplay = value; }
        }
        private MachineSettings mMacSettings = new MachineSettings();
        [SettingsName(2)]
        public MachineSettings MachineSettings
        {
            get { return mMacSettings; }
            set { mMacSettings = value; }
        }
        public override bool Equals(object obj)
        {
            // The cast is unchecked: an argument of another type throws InvalidCastException, and
            // a null argument passes the cast but throws NullReferenceException on the next line.
            GenSettings settings = (GenSettings)obj;
            MachineSettings machSetting = settings.MachineSettings;
            // Members are compared with == in one short-circuit chain, so the first mismatch ends
            // the check and returns false.
            if (this.MachineSettings.Acceleration == machSetting.Acceleration &&
                this.MachineSettings.AxisEmulation == machSetting.AxisEmulation &&
                this.MachineSettings.BlockCount == machSetting.BlockCount &&
                this.MachineSettings.CanOpenBitRate == machSetting.CanOpenBitRate &&
                this.MachineSettings.CreepSpeedVelocity == machSetting.CreepSpeedVelocity &&
                this.MachineSettings.Deceleration == machSetting.Deceleration &&
                this.MachineSettings.HandwheelFilterTime == machSetting.HandwheelFilterTime &&
                this.MachineSettings.InterpolationCycleTime == machSetting.InterpolationCycleTime &&
                this.MachineSettings.InterpolationDivider == machSetting.InterpolationDivider &&
                this.MachineSettings.NetdiskServerIPAddress == machSetting.NetdiskServerIPAddress &&
                this.MachineSettings.OverrideLimit == machSetting.OverrideLimit &&
                this.MachineSettings.ParameterArraySize == machSetting.ParameterArraySize &&
                this.MachineSettings.PositionToleranceDegree == machSetting.PositionToleranceDegree &&
                this.MachineSettings.PositionToleranceMM == machSetting.PositionToleranceMM &&
                this.MachineSettings.Presets == machSetting.Presets &&
                this.MachineSettings.QuickStopTime == machSetting.QuickStopTime &&
                this.MachineSettings.RampTime == machSetting.RampTime &&
                this.MachineSettings.ReverseBlockCount == machSetting.ReverseBlockCount &&
                this.MachineSettings.SoftwareLimitMode == machSetting.SoftwareLimitMode &&
                this.MachineSettings.Velocity == machSetting.Velocity &&
                this.MachineSettings.CfgCustomTech == machSetting.CfgCustomTech &&
                this.MachineSettings.DownloadToNC == machSetting.DownloadToNC) 
                return true;
            else return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
