/*
 * Holds a large set of machine settings as public get/set properties, each over a private field
 * whose initializer supplies the default a new instance starts with. Attributes on the properties
 * give a GroupSettings number, unit markers such as Percent, Length, TimeInS or Pressure, and a
 * Range. The accessors only read and write their field and never check those bounds, so any range
 * check has to happen wherever the attributes are read. Equals compares every property value by
 * value, and the nested enums give the typed choices used by the enum-valued properties.
 */
using System;

namespace PelbeRex
{
    /// <summary>
    /// A mutable settings holder with no constructor logic. A new instance takes every value from
    /// the field initializers at the bottom. Fields without an initializer start at 0, false or the
    /// enum member numbered 0.
    /// </summary>
    public class MiscControlParams
    {
        #region Enumeration
        /// <summary>
        /// Choice used by ControlMethod. Its numeric values 0 and 1 are also cast to double to
        /// build that property's Range, so renumbering them would shift the declared bounds too.
        /// </summary>
        public enum EControlMethod
        {
            Voltage = 0,
            Current = 1,
        }
        // Taper Mode, Blow Level and Valve
        [GroupSettings(5022), Range(1, 40), Percent]
        public double Max_Override_Adjust_Value
        {
            // The getter and setter pass the value straight through. A value outside the declared
            // 1 to 40 percent range is stored as given. The default is 20.
            get { return mMax_Override_Adjust_Value; }
            set { mMax_Override_Adjust_Value = value; }
        }
        /// <summary>
        /// Declared range is 3 to 19, and the field defaults to 9, which lies inside it.
        /// </summary>
        [GroupSettings(5023), Length]
        [Range(3, 19)]
        public double HC_Min_Height_For_2Steps
        {
            get { return mHC_Min_Height_For_2Steps; }
            set { mHC_Min_Height_For_2Steps = value; }
        }
        /// <summary>
        /// A valve count stored as a double with a declared range of 0 to 9. Its field has no
        /// initializer, so a new instance reports 0.
        /// </summary>
        [GroupSettings(5024)]
        [Range(0, 9)]
        public double Num_Of_Lub_Valves
        {
            get { return mNum_Of_Lub_Valves; }
            set { mNum_Of_Lub_Valves = value; }
        }
        /// <summary>
        /// X_Lub_Feedrate and Y_Lub_Feedrate share the 0 to 100000 speed range and both default to
        /// 10000.
        /// </summary>
        [Range(0, 100000), Speed]
        public double X_Lub_Feedrate
        {
            get { return mX_Lub_Feedrate; }
            set { mX_Lub_Feedrate = value; }
        }
        [Range(0, 100000), Speed]
        public double Y_Lub_Feedrate
        {
            get { return mY_Lub_Feedrate; }
            set { mY_Lub_Feedrate = value; }
        }
        /// <summary>
        /// Seconds, range 0.1 to 10, default 1.5. Unlike most delays in this class, its lower bound
        /// is above zero.
        /// </summary>
        [TimeInS, Range(0.1, 10)]
        public double Lub_On_Delay
        {
            get { return mLub_On_Delay; }
            set { mLub_On_Delay = value; }
        }
        /// <summary>
        /// Held as a ushort, so the Range of 1 to ushort.MaxValue means 1 to 65535 microseconds.
        /// Larger values cannot be stored at all, while 0 fits the type but lies below the declared
        /// minimum. The default is 50.
        /// </summary>
        [GroupSettings(5042), TimeInMicroS, Range(1, ushort.MaxValue)]
        public ushort MinBeamOnOrOffTime
        {
            get { return mMinBeamOnOrOffTime; }
            set { mMinBeamOnOrOffTime = value; }
        }
        /// <summary>
        /// Milliseconds, range 0 to 100. The default of 0.1 is a fraction of one millisecond.
        /// </summary>
        [TimeInMS, Range(0, 100)]
        public double AWSControlDelayTime
        {
            get { return mAWSControlDelayTime; }
            set { mAWSControlDelayTime = value; }
        }

        /// <summary>
        /// Pressure range 0 to 4, default 0.4.
        /// </summary>
        [GroupSettings(5029), Pressure, Range(0, 4)]  // Oxygen Length adjustment by Pressure difference 
        public double Max_Gas_Pressure_Adjust
        {
            get { return mMax_Gas_Pressure_Adjust; }
            set { mMax_Gas_Pressure_Adjust = value; }
        }
        
        /// <summary>
        /// Integer step count with a declared range of 1 to 20 and a default of 4. Zero and
        /// negative values fit the int type but fall outside the declared range.
        /// </summary>
        [Range(1, 20)] 
        public int Gas_Pressure_Adjust_Steps
        {
            get { return mGas_Pressure_Adjust_Steps; }
            set { mGas_Pressure_Adjust_Steps = value; }
        }
        /// <summary>
        /// Range 20 to 80 with a default of 30, the only property in this class whose default sits
        /// at a round third of its upper bound.
        /// </summary>
        [GroupSettings(5030), Range(20, 80), Length]
        public double HC_Off_Dist_Slow_Speed
        {
            get { return mHC_Off_Dist_Slow_Speed; }
            set { mHC_Off_Dist_Slow_Speed = value; }
        }

        /// <summary>
        /// Range 0 to 1. The field has no initializer, so a new instance starts at 0, the bottom of
        /// the range.
        /// </summary>
        [Range(0, 1), Length]
        public double TipTouchOffsetValue
        {
            get { return mTipTouchOffsetValue; }
            set { mTipTouchOffsetValue = value; }
        }
        /// <summary>
        /// ED_Slot_Start_Point_X and ED_Slot_Start_Point_Y carry a Length marker but no Range, so
        /// nothing declared here bounds them. Both start at 0.
        /// </summary>
        [GroupSettings(5031), Length]
        public double ED_Slot_Start_Point_X
        {
            get { return mED_Slot_Start_Point_X; }
            set { mED_Slot_Start_Point_X = value; }
        }
        [Length]
        public double ED_Slot_Start_Point_Y
        {
            get { return mED_Slot_Start_Point_Y; }
            set { mED_Slot_Start_Point_Y = value; }
        }
        /// <summary>
        /// The two slot spacing values share a range of 1 to 10000 and both default to 10.
        /// </summary>
        [Length, Range(1, 10000)]
        public double ED_Slot_Equi_Distance_X
        {
            get { return mED_Slot_Equi_Distance_X; }
            set { mED_Slot_Equi_Distance_X = value; }
        }
        [Length, Range(1, 10000)]
        public double ED_Slot_Peak_Peak_Dist_Y
        {
            get { return mED_Slot_Peak_Peak_Dist_Y; }
            set { mED_Slot_Peak_Peak_Dist_Y = value; }
        }
        /// <summary>
        /// Signed offsets allowed from -50 to 50. ED_X_Offset and ED_Y_Offset both default to 5.
        /// </summary>
        [Length, Range(-50, 50)]
        public double ED_X_Offset
        {
            get { return mED_X_Offset; }
            set { mED_X_Offset = value; }
        }
        [Length, Range(-50, 50)]
        public double ED_Y_Offset
        {
            get { return mED_Y_Offset; }
            set { mED_Y_Offset = value; }
        }

        /// <summary>
        /// Has only a Speed marker and no Range. The default is 20000.
        /// </summary>
        [Speed]
        public double ED_Feedrate
        {
            get { return mED_Feedrate; }
            set { mED_Feedrate = value; }
        }
        
        /// <summary>
        /// XAxisStartPosition and YAxisStartPosition have Length markers but no Range, and both
        /// start at 0.
        /// </summary>
        [Length]
        public double XAxisStartPosition
        {
            get { return mXAxisStartPosition ; }
            set { mXAxisStartPosition  = value; }
        }
        [Length]
        public double YAxisStartPosition
        {
            get { return mYAxisStartPosition; }
            set { mYAxisStartPosition = value; }
        }

        /// <summary>
        /// Carries no attributes. It defaults to Position1 because that member is numbered 0.
        /// </summary>
        public ESheetStopPosition SheetStopPosition
        {
            get { return mSheetStopPosition; }
            set { mSheetStopPosition = value; }
        }
        /// <summary>
        /// ED_HS_Calib_Active and SheetOriginPtAck are initialised to true. IsPilotDiodeInstalled
        /// has no initializer and so starts false.
        /// </summary>
        public bool ED_HS_Calib_Active
        {
            get { return mED_HS_Calib_Active; }
            set { mED_HS_Calib_Active = value; }
        }
        public bool SheetOriginPtAck
        {
            get { return mSheetOriginPtAck; }
            set { mSheetOriginPtAck = value; }
        }
        public bool IsPilotDiodeInstalled
        {
            get { return miPilotDiodeInstalled; }
            set { miPilotDiodeInstalled = value; }
        }

        /// <summary>
        /// GroupSettings 5034 opens the ED stopper block, whose counts are ints limited to 0 to 3.
        /// The defaults give 3 in X and 2 in Y.
        /// </summary>
        [GroupSettings(5034), Range(0, 3)]
        public int ED_Stopper_Num_X
        {
            get { return mED_Stopper_Num_X; }
            set { mED_Stopper_Num_X = value; }
        }
        [Range(0, 3)]
        public int ED_Stopper_Num_Y
        {
            get { return mED_Stopper_Num_Y; }
            set { mED_Stopper_Num_Y = value; }
        }
        [Range(0, 100), Length]
        public double ED_Stopper_Len_X
        {
            get { return mED_Stopper_Len_X; }
            set { mED_Stopper_Len_X = value; }
        }
        [Range(0, 100), Length]
        public double ED_Stopper_Wid_Y
        {
            get { return mED_Stopper_Wid_Y; }
            set { mED_Stopper_Wid_Y = value; }
        }
        /// <summary>
        /// The three X distances have upper bounds of 1000, 2000 and 3000. Their defaults of 280,
        /// 715 and 990 all fall inside those bounds.
        /// </summary>
        [Range(0, 1000), Length]
        public double ED_Stop1_Dist_Org_X
        {
            get { return mED_Stop1_Dist_Org_X; }
            set { mED_Stop1_Dist_Org_X = value; }
        }
        [Range(0, 2000), Length]
        public double ED_Stop1_Dist_Stop2_X
        {
            get { return mED_Stop1_Dist_Stop2_X; }
            set { mED_Stop1_Dist_Stop2_X = value; }
        }
        [Range(0, 3000), Length]
        public double ED_Stop2_Dist_Stop3_X
        {
            get { return mED_Stop2_Dist_Stop3_X; }
            set { mED_Stop2_Dist_Stop3_X = value; }
        }
        /// <summary>
        /// The Y distances use the same bounds as the X ones. ED_Stop2_Dist_Stop3_Y is the only one
        /// of the six distances without an initializer, so it starts at 0 while the other five
        /// start nonzero.
        /// </summary>
        [Range(0, 1000), Length]
        public double ED_Stop1_Dist_Org_Y
        {
            get { return mED_Stop1_Dist_Org_Y; }
            set { mED_Stop1_Dist_Org_Y = value; }
        }
        [Range(0, 2000), Length]
        public double ED_Stop1_Dist_Stop2_Y
        {
            get { return mED_Stop1_Dist_Stop2_Y; }
            set { mED_Stop1_Dist_Stop2_Y = value; }
        }
        [Range(0, 3000), Length]
        public double ED_Stop2_Dist_Stop3_Y
        {
            get { return mED_Stop2_Dist_Stop3_Y; }
            set { mED_Stop2_Dist_Stop3_Y = value; }
        }

        /// <summary>
        /// Another count stored as a double, with a range of 0 to 16 and a default of 4.
        /// </summary>
        [GroupSettings(5036), Range(0, 16)]
        public double Num_Of_Anti_Blow_Valves
        {
            get { return mNum_Of_Anti_Blow_Valves; }
            set { mNum_Of_Anti_Blow_Valves = value; }
        }
        /// <summary>
        /// The on, wait and lag times share a range of 0 to 100000 seconds. Their defaults are 0.2,
        /// 20 and 20.
        /// </summary>
        [Range(0, 100000), TimeInS]
        public double Anti_Blow_Valve_On_Time
        {
            get { return mAnti_Blow_Valve_On_Time; }
            set { mAnti_Blow_Valve_On_Time = value; }
        }
        [Range(0, 100000), TimeInS]
        public double Anti_Blow_Valve_Wait_Time
        {
            get { return mAnti_Blow_Valve_Wait_Time; }
            set { mAnti_Blow_Valve_Wait_Time = value; }
        }
        [Range(0, 100000), TimeInS]
        public double OfflineAntiBlowLagTime
        {
            get { return mOfflineAntiBlowLagTime; }
            set { mOfflineAntiBlowLagTime = value; }
        }

        /// <summary>
        /// Carries no attributes and starts false.
        /// </summary>
        public bool IsFilterSensor
        {
            get { return miFilterSensor; }
            set { miFilterSensor = value; }
        }

        // Cutting Pressure 
        [GroupSettings(5025)]
        public EGasConfiguration GasConfiguration
        {
            // Defaults to Normal, the member numbered 0 of the four members numbered 0 to 3.
            get { return mGasConfiguration; }
            set { mGasConfiguration = value; }
        }
        /// <summary>
        /// The only property in the class with a Regen attribute. Its field has no initializer, so
        /// it starts false.
        /// </summary>
        [Regen]
        public bool IsCalibrationOn
        {
            get { return miCalibration; }
            set { miCalibration = value; }
        }

        /// <summary>
        /// All four HP and LP command and feedback corrections allow -10 to 10 percent. Each starts
        /// at 0, the midpoint of that range.
        /// </summary>
        [Range(-10, 10), Percent]
        public double HP_Gas_Regulator_Command_Correction
        {
            get { return mHP_Gas_Regulator_Command_Correction; }
            set { mHP_Gas_Regulator_Command_Correction = value; }
        }
        [Range(-10, 10), Percent]
        public double HP_Gas_Regulator_Feedback_Correction
        {
            get { return mHP_Gas_Regulator_Feedback_Correction; }
            set { mHP_Gas_Regulator_Feedback_Correction = value; }
        }
        [Range(-10, 10), Percent]
        public double LP_Gas_Regulator_Command_Correction
        {
            get { return mLP_Gas_Regulator_Command_Correction; }
            set { mLP_Gas_Regulator_Command_Correction = value; }
        }
        [Range(-10, 10), Percent]
        public double LP_Gas_Regulator_Feedback_Correction
        {
            get { return mLP_Gas_Regulator_Feedback_Correction; }
            set { mLP_Gas_Regulator_Feedback_Correction = value; }
        }
        /// <summary>
        /// The Up and Down solenoid delays and the two Hyd motor times are seconds in 0 to 100.
        /// They default to 0.1, 0.1, 2 and 30.
        /// </summary>
        [GroupSettings(5032), TimeInS, Range(0, 100)]
        public double Up_Solenoid_Off_Delay_Time
        {
            get { return mUp_Solenoid_Off_Delay_Time; }
            set { mUp_Solenoid_Off_Delay_Time = value; }
        }
        [TimeInS, Range(0, 100)]
        public double Down_Solenoid_Off_Delay_Time
        {
            get { return mDown_Solenoid_Off_Delay_Time; }
            set { mDown_Solenoid_Off_Delay_Time = value; }
        }
        [TimeInS, Range(0, 100)]
        public double Hyd_Motor_Off_Delay_Time
        {
            get { return mHyd_Motor_Off_Delay_Time; }
            set { mHyd_Motor_Off_Delay_Time = value; }
        }
        [TimeInS, Range(0, 100)]
        public double Hyd_Motor_ON_Max_Time_Out
        {
            get { return mHyd_Motor_ON_Max_Time_Out; }
            set { mHyd_Motor_ON_Max_Time_Out = value; }
        }
        /// <summary>
        /// The Fwd/Rev time-outs allow up to 200 seconds, twice the limit of the other times in
        /// this block. They default to 40 for fast and 20 for slow.
        /// </summary>
        [TimeInS, Range(0, 200)]
        public double Fwd_Rev_Fast_Move_Time_Out
        {
            get { return mFwd_Rev_Fast_Move_Time_Out; }
            set { mFwd_Rev_Fast_Move_Time_Out = value; }
        }
        [TimeInS, Range(0, 200)]
        public double Fwd_Rev_Slow_Move_Time_Out
        {
            get { return mFwd_Rev_Slow_Move_Time_Out; }
            set { mFwd_Rev_Slow_Move_Time_Out = value; }
        }
        /// <summary>
        /// Carries no attributes. It defaults to Jog, the member numbered 0.
        /// </summary>
        public EFwdRevBtnFuncType Fwd_Rev_Btn_Func_Type
        {
            get { return mFwd_Rev_Btn_Func_Type; }
            set { mFwd_Rev_Btn_Func_Type = value; }
        }

        /// <summary>
        /// The three NozClean offsets and the two HS_Calib offsets have Length markers but no
        /// Range, and all five start at 0.
        /// </summary>
        [GroupSettings(5033), Length]
        public double NozClean_X_Offset
        {
            get { return mNozClean_X_Offset; }
            set { mNozClean_X_Offset = value; }
        }
        [Length]
        public double NozClean_Y_Offset
        {
            get { return mNozClean_Y_Offset; }
            set { mNozClean_Y_Offset = value; }
        }
        [Length]
        public double NozClean_Z_Offset
        {
            get { return mNozClean_Z_Offset; }
            set { mNozClean_Z_Offset = value; }
        }
        [Length]
        public double HS_Calib_X_Offset
        {
            get { return mHS_Calib_X_Offset; }
            set { mHS_Calib_X_Offset = value; }
        }
        [Length]
        public double HS_Calib_Y_Offset
        {
            get { return mHS_Calib_Y_Offset; }
            set { mHS_Calib_Y_Offset = value; }
        }
        // Quantum-V PIP
        [GroupSettings(5026), DegreeInCelsius, Range(25, 99)]
        public double Sensor_Insert_Temperature
        {
            // The five temperatures in this block share a range of 25 to 99 degrees Celsius.
            // Sensor insert, protective window, collimating lens, focal lens and cutting head
            // default to 50, 49, 56, 53 and 55 in that order.
            get { return mSensor_Insert_Temperature; }
            set { mSensor_Insert_Temperature = value; }
        }
        [Percent, Range(20, 99)]
        public double Plasma_Value_Percentage
        {
            get { return mPlasma_Value_Percentage; }
            set { mPlasma_Value_Percentage = value; }
        }
        [DegreeInCelsius, Range(25, 99)]
        public double Protective_Window_Temperature
        {
            get { return mProtective_Window_Temperature; }
            set { mProtective_Window_Temperature = value; }
        }

        [DegreeInCelsius, Range(25, 99)]
        public double Collimating_Lens_Temperature
        {
            get { return mCollimating_Lens_Temperature; }
            set { mCollimating_Lens_Temperature = value; }
        }
        [DegreeInCelsius, Range(25, 99)]
        public double Focal_Lens_Temperature
        {
            get { return mFocal_Lens_Temperature; }
            set { mFocal_Lens_Temperature = value; }
        }

        [DegreeInCelsius, Range(25, 99)]
        public double Cutting_Head_Temperature
        {
            get { return mCutting_Head_Temperature; }
            set { mCutting_Head_Temperature = value; }
        }
        /// <summary>
        /// Has a Range of 0 to 1000 but no unit marker. The default is 10.
        /// </summary>
        [Range(0, 1000)]
        public double Diffusion_Light_Level
        {
            get { return mDiffusion_Light_Level; }
            set { mDiffusion_Light_Level = value; }
        }

        /// <summary>
        /// Opening and closing torque are percentages from 0 to 100, defaulting to 50 and 30. The
        /// delay times that follow default to 5 and 8 seconds.
        /// </summary>
        [GroupSettings(5037), Range(0, 100), Percent]
        public double Set_Torque_Value_Opening
        {
            get { return mSet_Torque_Value_Opening; }
            set { mSet_Torque_Value_Opening = value; }
        }

        [Range(0, 100), Percent]
        public double Set_Torque_Value_Closing
        {
            get { return mSet_Torque_Value_Closing; }
            set { mSet_Torque_Value_Closing = value; }
        }
        [Range(0, 1000), TimeInS]
        public double Opening_Delay_Time
        {
            get { return mOpening_Delay_Time; }
            set { mOpening_Delay_Time = value; }
        }
        [Range(0, 1000), TimeInS]
        public double Closing_Delay_Time
        {
            get { return mClosing_Delay_Time; }
            set { mClosing_Delay_Time = value; }
        }
        /// <summary>
        /// An angle from 0 to 360, default 10.
        /// </summary>
        [Range(0, 360), Angle]
        public double Unwinding_Nozzle_Position
        {
            get { return mUnwinding_Nozzle_Position; }
            set { mUnwinding_Nozzle_Position = value; }
        }


        /// <summary>
        /// The casts turn Voltage and Current into 0.0 and 1.0, so the Range covers exactly the two
        /// defined members. The field has no initializer, so a new instance starts at Voltage.
        /// </summary>
        [GroupSettings(5038), Range((double)EControlMethod.Voltage, (double)EControlMethod.Current)]
        public EControlMethod ControlMethod
        {
            get { return mControlMethod; }
            set { mControlMethod = value; }
        }
        /// <summary>
        /// Pressure range 0 to 30. The field initializer matches the factory figure noted beside
        /// the property.
        /// </summary>
        [Range(0, 30), Pressure]
        public double MaxPressure // 10 by factory
        {
            get { return mMaxPressure; }
            set { mMaxPressure = value; }
        }


        /// <summary>
        /// LPGOnDelay and LPGOffDelay are milliseconds from 0 to 1000, and each starts at 1.
        /// </summary>
        [GroupSettings(5039), Range(0, 1000), TimeInMS]
        public double LPGOnDelay // 1 by factory
        {
            get { return mLPGOnDelay; }
            set { mLPGOnDelay = value; }
        }
        [Range(0, 1000), TimeInMS]
        public double LPGOffDelay // 1 by factory
        {
            get { return mLPGOffDelay; }
            set { mLPGOffDelay = value; }
        }


        /// <summary>
        /// The four levels are ints from 0 to 1000 with PressureInMilli markers. The defaults give
        /// a warning band of 30 to 60 and an error band of 20 to 60, so the minimums differ by 10
        /// while the maximums coincide. The setters do not relate the levels to each other, so a
        /// Min above its Max can be stored.
        /// </summary>
        [GroupSettings(5040), Range(0, 1000), PressureInMilli]
        public int MinWarningLevel // 30 by factory
        {
            get { return mMinWarningLevel; }
            set { mMinWarningLevel = value; }
        }
        [Range(0, 1000), PressureInMilli]
        public int MaxWarningLevel // 60 by factory
        {
            get { return mMaxWarningLevel; }
            set { mMaxWarningLevel = value; }
        }
        [Range(0, 1000), PressureInMilli]
        public int MinErrorLevel // 20 by factory
        {
            get { return mMinErrorLevel; }
            set { mMinErrorLevel = value; }
        }
        [Range(0, 1000), PressureInMilli]
        public int MaxErrorLevel // 60 by factory
        {
            get { return mMaxErrorLevel; }
            set { mMaxErrorLevel = value; }
        }


        /// <summary>
        /// The offline factor defaults to 15 and the online factor to 30. Both lie within the
        /// shared 0 to 1000 range.
        /// </summary>
        [GroupSettings(5041), Range(0, 1000)]
        public double OfflineBrokenFactor
        {
            get { return mOfflineBrokenFactor; }
            set { mOfflineBrokenFactor = value; }
        }
        [Range(0, 1000)]
        public double OnlineBrokenFactor // 30 by factory
        {
            get { return mOnlineBrokenFactor; }
            set { mOnlineBrokenFactor = value; }
        }
        /// <summary>
        /// WarnLimit and ErrorLimit are ushort percentages from 0 to 100, defaulting to 60 and 20.
        /// Being ushort, they cannot hold negative or fractional values.
        /// </summary>
        [Range(0, 100), Percent]
        public ushort WarnLimit // 60 by factory
        {
            get { return mWarnLimit; }
            set { mWarnLimit = value; }
        }
        [Range(0, 100), Percent]
        public ushort ErrorLimit // 20 by factory
        {
            get { return mErrorLimit; }
            set { mErrorLimit = value; }
        }
        /// <summary>
        /// Seconds from 0 to 1000, default 1.
        /// </summary>
        [Range(0, 1000), TimeInS]
        public double DelayTimeToReportWarn
        {
            get { return mDelayTimeToReportWarn; }
            set { mDelayTimeToReportWarn = value; }
        }

        /// <summary>
        /// Carries no attributes and starts false.
        /// </summary>
        public bool StopTheProgramIfDirty
        {
            get { return mStopTheProgramIfDirty; }
            set { mStopTheProgramIfDirty = value; }
        }
        #endregion

        /// <summary>
        /// Value equality across all 84 properties. The as cast yields null both for a null
        /// argument and for an object of another type, and either case returns false. Otherwise it
        /// returns true only when every property matches, and an instance of a derived type passes
        /// the cast as well.
        /// </summary>
        public override bool Equals(Object obj)
        {
            MiscControlParams mcp = obj as MiscControlParams;
            if (mcp == null)
            {
                return false;
            }
            // The && chain stops at the first property that differs. Doubles are compared with ==,
            // so values that differ only by rounding count as different; for example, 0.1 + 0.2
            // does not equal 0.3. A new property takes part in equality only once a line for it is
            // added here.
            if(
                   mcp.Collimating_Lens_Temperature == this.Collimating_Lens_Temperature
                && mcp.Cutting_Head_Temperature     == this.Cutting_Head_Temperature
                && mcp.Diffusion_Light_Level        == this.Diffusion_Light_Level
                && mcp.Focal_Lens_Temperature       == this.Focal_Lens_Temperature
                && mcp.HC_Min_Height_For_2Steps     == this.HC_Min_Height_For_2Steps
                && mcp.Num_Of_Lub_Valves            == this.Num_Of_Lub_Valves
                && mcp.X_Lub_Feedrate               == this.X_Lub_Feedrate    
                && mcp.Y_Lub_Feedrate               == this.Y_Lub_Feedrate    
                && mcp.Num_Of_Anti_Blow_Valves      == this.Num_Of_Anti_Blow_Valves
                && mcp.Anti_Blow_Valve_On_Time      == this.Anti_Blow_Valve_On_Time
                && mcp.Anti_Blow_Valve_Wait_Time    == this.Anti_Blow_Valve_Wait_Time
                && mcp.OfflineAntiBlowLagTime       == this.OfflineAntiBlowLagTime
                && mcp.IsFilterSensor               == this.IsFilterSensor
                && mcp.IsCalibrationOn              == this.IsCalibrationOn
                && mcp.Set_Torque_Value_Opening     == this.Set_Torque_Value_Opening
                && mcp.Set_Torque_Value_Closing     == this.Set_Torque_Value_Closing
                && mcp.Opening_Delay_Time           == this.Opening_Delay_Time
                && mcp.Closing_Delay_Time           == this.Closing_Delay_Time
                && mcp.Unwinding_Nozzle_Position    == this.Unwinding_Nozzle_Position
                && mcp.ControlMethod                == this.ControlMethod
                && mcp.MaxPressure                  == this.MaxPressure
                && mcp.LPGOnDelay                   == this.LPGOnDelay
                && mcp.LPGOffDelay                  == this.LPGOffDelay
                && mcp.MinWarningLevel              == this.MinWarningLevel
                && mcp.MaxWarningLevel              == this.MaxWarningLevel
                && mcp.MinErrorLevel                == this.MinErrorLevel
                && mcp.MaxErrorLevel                == this.MaxErrorLevel
                && mcp.OfflineBrokenFactor          == this.OfflineBrokenFactor
                && mcp.OnlineBrokenFactor           == this.OnlineBrokenFactor
                && mcp.WarnLimit                    == this.WarnLimit
                && mcp.ErrorLimit                   == this.ErrorLimit
                && mcp.DelayTimeToReportWarn        == this.DelayTimeToReportWarn
                && mcp.StopTheProgramIfDirty        == this.StopTheProgramIfDirty
                && mcp.HP_Gas_Regulator_Command_Correction  == this.HP_Gas_Regulator_Command_Correction
                && mcp.HP_Gas_Regulator_Feedback_Correction == this.HP_Gas_Regulator_Feedback_Correction
                && mcp.LP_Gas_Regulator_Command_Correction  == this.LP_Gas_Regulator_Command_Correction
                && mcp.LP_Gas_Regulator_Feedback_Correction == this.LP_Gas_Regulator_Feedback_Correction
                && mcp.Lub_On_Delay                         == this.Lub_On_Delay
                && mcp.AWSControlDelayTime                  == this.AWSControlDelayTime
                && mcp.MinBeamOnOrOffTime                   == this.MinBeamOnOrOffTime
                && mcp.Max_Gas_Pressure_Adjust              == this.Max_Gas_Pressure_Adjust
                && mcp.Gas_Pressure_Adjust_Steps            == this.Gas_Pressure_Adjust_Steps
                && mcp.HC_Off_Dist_Slow_Speed               == this.HC_Off_Dist_Slow_Speed
                && mcp.TipTouchOffsetValue                  == this.TipTouchOffsetValue
                && mcp.ED_Slot_Start_Point_X                == this.ED_Slot_Start_Point_X
                && mcp.ED_Slot_Start_Point_Y                == this.ED_Slot_Start_Point_Y
                && mcp.ED_Slot_Equi_Distance_X              == this.ED_Slot_Equi_Distance_X
                && mcp.ED_Slot_Peak_Peak_Dist_Y             == this.ED_Slot_Peak_Peak_Dist_Y
                && mcp.ED_X_Offset                          == this.ED_X_Offset
                && mcp.ED_Y_Offset                          == this.ED_Y_Offset
                && mcp.ED_Feedrate                          == this.ED_Feedrate
                && mcp.ED_HS_Calib_Active                   == this.ED_HS_Calib_Active
                && mcp.XAxisStartPosition                   == this.XAxisStartPosition
                && mcp.YAxisStartPosition                   == this.YAxisStartPosition
                && mcp.SheetOriginPtAck                     == this.SheetOriginPtAck
                && mcp.IsPilotDiodeInstalled                == this.IsPilotDiodeInstalled
                && mcp.Max_Override_Adjust_Value            == this.Max_Override_Adjust_Value
                && mcp.Plasma_Value_Percentage              == this.Plasma_Value_Percentage
                && mcp.Protective_Window_Temperature        == this.Protective_Window_Temperature
                && mcp.Sensor_Insert_Temperature            == this.Sensor_Insert_Temperature
                && mcp.Up_Solenoid_Off_Delay_Time           == this.Up_Solenoid_Off_Delay_Time
                && mcp.Down_Solenoid_Off_Delay_Time         == this.Down_Solenoid_Off_Delay_Time
                && mcp.Hyd_Motor_Off_Delay_Time             == this.Hyd_Motor_Off_Delay_Time
                && mcp.Hyd_Motor_ON_Max_Time_Out            == this.Hyd_Motor_ON_Max_Time_Out
                && mcp.Fwd_Rev_Fast_Move_Time_Out           == this.Fwd_Rev_Fast_Move_Time_Out
                && mcp.Fwd_Rev_Slow_Move_Time_Out           == this.Fwd_Rev_Slow_Move_Time_Out
                && mcp.Fwd_Rev_Btn_Func_Type                == this.Fwd_Rev_Btn_Func_Type
                && mcp.SheetStopPosition                    == this.SheetStopPosition
                && mcp.GasConfiguration                     == this.GasConfiguration
                && mcp.NozClean_X_Offset                    == this.NozClean_X_Offset
                && mcp.NozClean_Y_Offset                    == this.NozClean_Y_Offset
                && mcp.NozClean_Z_Offset                    == this.NozClean_Z_Offset
                && mcp.HS_Calib_X_Offset                    == this.HS_Calib_X_Offset
                && mcp.HS_Calib_Y_Offset                    == this.HS_Calib_Y_Offset
                && mcp.ED_Stopper_Num_X                     == this.ED_Stopper_Num_X
                && mcp.ED_Stopper_Num_Y                     == this.ED_Stopper_Num_Y
                && mcp.ED_Stopper_Len_X                     == this.ED_Stopper_Len_X
                && mcp.ED_Stopper_Wid_Y                     == this.ED_Stopper_Wid_Y
                && mcp.ED_Stop1_Dist_Org_X                  == this.ED_Stop1_Dist_Org_X
                && mcp.ED_Stop1_Dist_Stop2_X                == this.ED_Stop1_Dist_Stop2_X
                && mcp.ED_Stop2_Dist_Stop3_X                == this.ED_Stop2_Dist_Stop3_X
                && mcp.ED_Stop1_Dist_Org_Y                  == this.ED_Stop1_Dist_Org_Y
                && mcp.ED_Stop1_Dist_Stop2_Y                == this.ED_Stop1_Dist_Stop2_Y
                && mcp.ED_Stop2_Dist_Stop3_Y                == this.ED_Stop2_Dist_Stop3_Y
              )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delegates to the base implementation without reading any of the properties that Equals
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// Typed choice for Fwd_Rev_Btn_Func_Type. The explicit int base and the numbering 0 and 1
        /// fix the stored values.
        /// </summary>
        public enum EFwdRevBtnFuncType : int
        {
            Jog = 0,
            Auto = 1,
        }
        /// <summary>
        /// Four positions numbered 0 to 3. Position1 is the value a new instance gets for
        /// SheetStopPosition.
        /// </summary>
        public enum ESheetStopPosition
        {
            Position1 = 0,
            Position2 = 1,
            Position3 = 2,
            Position4 = 3,
        }
        /// <summary>
        /// Values 0 to 3 are the choices for GasConfiguration, and Normal at 0 is its default.
        /// </summary>
        public enum EGasConfiguration
        {
            Normal = 0,
            O2InLowPressureLine = 1,
            AirInLowPressureLine = 2,
            O2AndAirInLowPressureLine = 3
        }


        /// <summary>
        /// Defaults to 20, within the 1 to 40 range declared on its property.
        /// </summary>
        private double mMax_Override_Adjust_Value = 20;    // Add to match Hi-G
        private double mHC_Min_Height_For_2Steps = 9;              // Jogging Height for Taper Cut added 17th May 2011
        private double mNum_Of_Lub_Valves;
        private double mX_Lub_Feedrate = 10000;
        private double mY_Lub_Feedrate = 10000;
        private double mLub_On_Delay = 1.5;
        /// <summary>
        /// The default of 50 lies inside the declared range of 1 to 65535.
        /// </summary>
        private ushort mMinBeamOnOrOffTime = 50;
        private double mAWSControlDelayTime = 0.1;
        private double mMax_Gas_Pressure_Adjust = 0.4;
        private int mGas_Pressure_Adjust_Steps = 4;
        private double mHC_Off_Dist_Slow_Speed = 30;
        private double mTipTouchOffsetValue;

        private double mED_Slot_Start_Point_X;
        private double mED_Slot_Start_Point_Y;
        /// <summary>
        /// The slot spacings start at 10, the ED offsets at 5 and the ED feedrate at 20000. The
        /// slot start points and axis start positions have no initializer and start at 0.
        /// </summary>
        private double mED_Slot_Equi_Distance_X = 10;
        private double mED_Slot_Peak_Peak_Dist_Y = 10;
        private double mED_X_Offset = 5;
        private double mED_Y_Offset = 5;
        private double mED_Feedrate = 20000;
        private double mXAxisStartPosition;
        private double mYAxisStartPosition;
        private ESheetStopPosition mSheetStopPosition;
        private bool mED_HS_Calib_Active = true;
        private bool mSheetOriginPtAck = true;
        private bool miPilotDiodeInstalled;
        //Misloaded
        private int mED_Stopper_Num_X = 3;
        private int mED_Stopper_Num_Y = 2;
        /// <summary>
        /// Stopper length and width defaults of 55 and 60 both fall within their declared 0 to 100
        /// range.
        /// </summary>
        private double mED_Stopper_Len_X = 55;
        private double mED_Stopper_Wid_Y = 60;
        private double mED_Stop1_Dist_Org_X = 280;
        private double mED_Stop1_Dist_Stop2_X = 715;
        private double mED_Stop2_Dist_Stop3_X = 990;
        private double mED_Stop1_Dist_Org_Y = 290;
        private double mED_Stop1_Dist_Stop2_Y = 595;
        private double mED_Stop2_Dist_Stop3_Y;

        private double mNum_Of_Anti_Blow_Valves = 4;
        private double mAnti_Blow_Valve_On_Time = 0.2;
        private double mAnti_Blow_Valve_Wait_Time = 20;
        private double mOfflineAntiBlowLagTime = 20;
        private bool miFilterSensor;
        private EGasConfiguration mGasConfiguration;
        private bool miCalibration;
        private double mHP_Gas_Regulator_Command_Correction;
        private double mHP_Gas_Regulator_Feedback_Correction;
        private double mLP_Gas_Regulator_Command_Correction;
        private double mLP_Gas_Regulator_Feedback_Correction;
        /// <summary>
        /// These eight fields give the timing defaults that the solenoid, Hyd and Fwd/Rev
        /// properties report when nothing has been set.
        /// </summary>
        private double mUp_Solenoid_Off_Delay_Time = 0.1;
        private double mDown_Solenoid_Off_Delay_Time = 0.1;
        private double mHyd_Motor_Off_Delay_Time = 2;
        private double mHyd_Motor_ON_Max_Time_Out = 30;
        private double mFwd_Rev_Fast_Move_Time_Out = 40;
        private double mFwd_Rev_Slow_Move_Time_Out = 20;
        private EFwdRevBtnFuncType mFwd_Rev_Btn_Func_Type;
        private double mNozClean_X_Offset;
        private double mNozClean_Y_Offset;
        private double mNozClean_Z_Offset;
        private double mHS_Calib_X_Offset;
        private double mHS_Calib_Y_Offset;
        private double mSensor_Insert_Temperature = 50;
        private double mPlasma_Value_Percentage = 80;
        private double mProtective_Window_Temperature = 49;
        private double mCollimating_Lens_Temperature = 56;
        private double mFocal_Lens_Temperature = 53;
        private double mCutting_Head_Temperature = 55;
        private double mDiffusion_Light_Level = 10;
        private double mSet_Torque_Value_Opening = 50;
        private double mSet_Torque_Value_Closing = 30;
        private double mOpening_Delay_Time = 5;
        private double mClosing_Delay_Time = 8;
        private double mUnwinding_Nozzle_Position = 10;
        private EControlMethod mControlMethod;
        /// <summary>
        /// These initializers repeat the factory figures noted on their properties: 10, 1, 1, 30,
        /// 60, 20 and 60.
        /// </summary>
        private double mMaxPressure = 10;
        private double mLPGOnDelay = 1;
        private double mLPGOffDelay = 1;
        private int mMinWarningLevel = 30;
        private int mMaxWarningLevel = 60;
        private int mMinErrorLevel = 20;
        private int mMaxErrorLevel = 60;
        private double mOfflineBrokenFactor = 15;
        private double mOnlineBrokenFactor = 30;
        /// <summary>
        /// The ushort defaults of 60 and 20 both lie within the 0 to 100 range declared on
        /// WarnLimit and ErrorLimit.
        /// </summary>
        private ushort mWarnLimit = 60;
        private ushort mErrorLimit = 20;
        private double mDelayTimeToReportWarn = 1;
        private bool mStopTheProgramIfDirty;

    }
}
