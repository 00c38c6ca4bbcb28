/*
 * Holds the configuration of one machine axis as a flat set of properties, each tagged with
 * attributes giving an order number and, for some, a group, range or unit. Fourteen flag-like
 * properties (AxisType and thirteen booleans) are not stored on their own. Their setters rebuild
 * the packed integer AxisProperty from all flag fields through RecomputeAxisProperty. Their
 * getters first decode that integer back into the fields through GetValue, so AxisProperty is the
 * state both directions share. Filter tells, per property name, whether that property applies to
 * the axis's connection, name and flags, and sets AxisAddrArr as a side effect.
 */
using CAMLib;
using CUILib;
using System;
using System.Linq;

namespace PelbeRex
{
	public class AxisSettings
	{
		/// <summary>
		/// Read by Filter to pick AxisAddrArr and to decide whether the analog controller and
		/// encoder settings apply.
		/// </summary>
		public enum EAxisAddress
		{
			AnalogAxis,
			CANAxis,
			VirtualAxis,
			EtherCATAxis
		}
		/// <summary>
		/// Members are compared as strings against AxisName through ToString; UserDefined is
		/// special in the AxisName setter, and LPC1 and LPC2 are special in Filter.
		/// </summary>
		public enum EAxisName
		{
			X,
			Y,
			Z,
			C,
			U,
			V,
			W,
			A,
			B,
			u,
			v,
			w,
			x,
			y,
			z,
			a,
			b,
			c,
			Focus1,
			Focus2,
			UserDefined,
			None,
			LPC1,
			LPC2,
			Pallet1,
			Pallet2
		}
		/// <summary>
		/// Stored in bit 0 of AxisProperty: LinearAxis clears it and RotaryAxis sets it.
		/// </summary>
		public enum EAxisType
		{
			LinearAxis,
			RotaryAxis
		}
		public enum EDirection
		{
			Positive,
			Negative
		}
		/// <summary>
		/// Values are explicit and not contiguous, so a stored integer maps to a member only if it
		/// is exactly one of these numbers.
		/// </summary>
		public enum EHomingMode
		{
			HomeSwitchAndZeroPulse = 0,
			HomeSwitch = 1,
			ZeroPulse = 8,
			EndSwitchAndZeroPulse = 9,
			SetCurrentPosition = 35
		}
		/// <summary>
		/// NoHoming through Five take 0 to 5 implicitly; each Minus member takes the matching
		/// negative number.
		/// </summary>
		public enum EHomingSequence
		{
			NoHoming,
			One,
			Two,
			Three,
			Four,
			Five,
			MinusOne = -1,
			MinusTwo = -2,
			MinusThree = -3,
			MinusFour = -4,
			MinusFive = -5
		}

		string mAxisName;
		[SkipAttribute]
		[OrderAttribute(15)]
		public string AxisName
		{
			get => mAxisName;
			// Every assignment other than UserDefined takes the current value of the shared static
			// counter and advances it, so assigning the same name twice gives two different
			// indexes; UserDefined gets -1 and leaves the counter alone. Example: with AxisIdx at
			// 2, setting "X" gives AxisNameWithIdx 2 and leaves AxisIdx at 3.
			set
			{
				mAxisName = value;
				if (mAxisName == EAxisName.UserDefined.ToString())
					mAxisNameWithIdx = -1;
				else
				{
					mAxisNameWithIdx = AxisIdx;
					AxisIdx++;
				}
			}
		}
		/// <summary>
		/// Shared by all instances and never reset in this class; it is the next index the AxisName
		/// setter hands out.
		/// </summary>
		public static int AxisIdx;
		int mAxisNameWithIdx;
		[SkipAttribute]
		[OrderAttribute(44)]
		public int AxisNameWithIdx
		{
			get => mAxisNameWithIdx;
			set => mAxisNameWithIdx = value;
		}

		/// <summary>
		/// Backing field for bit 0 of AxisProperty; like the other flag fields below, it is
		/// overwritten from the mask on every read of its property.
		/// </summary>
		EAxisType mAxisType;
		[GroupSettings(GroupSettingsAttribute.EGroup.AxisMapping)]
		[RegenAttribute]
		[OrderAttribute(48)]
		public EAxisType AxisType
		{
			// Decodes bit 0 from AxisProperty before returning, so a value written straight to
			// AxisProperty wins over an earlier AxisType assignment.
			get
			{
				GetValue(0);
				return mAxisType;
			}
			set
			{
				// The field must be stored before the recompute, because RecomputeAxisProperty
				// builds the whole mask from all flag fields.
				mAxisType = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Inverted: true means bit 1 is clear, since RecomputeAxisProperty adds 2 only when this
		/// is false and GetValue reads a 0 in bit 1 as true.
		/// </summary>
		bool miEndSwitch;
		[OrderAttribute(55)]
		public bool LimitSwitch
		{
			get
			{
				GetValue(1);
				return miEndSwitch;
			}
			set
			{
				miEndSwitch = value;
				RecomputeAxisProperty();
			}
		}
		bool miSpindle;
		[OrderAttribute(62)]
		public bool Spindle
		{
			get
			{
				GetValue(2);
				return miSpindle;
			}
			set
			{
				miSpindle = value;
				RecomputeAxisProperty();
			}
		}
		bool miMeasurementAxis;
		[OrderAttribute(69)]
		public bool MeasurementAxis
		{
			get
			{
				// Bit 3 is decoded together with bit 2 by GetValue(2), which sets both the spindle
				// and the measurement fields in one call.
				GetValue(2);
				return miMeasurementAxis;
			}
			set
			{
				miMeasurementAxis = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Bits 4 and 5 are encoded as a pair; both this getter and the short-way getter decode
		/// through GetValue(4).
		/// </summary>
		bool miModulo360Axis;
		[OrderAttribute(76)]
		public bool Modulo360Axis
		{
			get
			{
				GetValue(4);
				return miModulo360Axis;
			}
			set
			{
				miModulo360Axis = value;
				RecomputeAxisProperty();
			}
		}
		bool miModulo360AxisShortWay;
		[RegenAttribute]
		[OrderAttribute(83)]
		public bool Modulo360AxisShortWay
		{
			get
			{
				GetValue(4);
				return miModulo360AxisShortWay;
			}
			set
			{
				miModulo360AxisShortWay = value;
				RecomputeAxisProperty();
			}
		}
		bool miGantryAxis;
		[RegenAttribute]
		[OrderAttribute(90)]
		public bool GantryAxis
		{
			get
			{
				GetValue(6);
				return miGantryAxis;
			}
			set
			{
				miGantryAxis = value;
				RecomputeAxisProperty();
			}
		}
		bool miHandwheel;
		[OrderAttribute(97)]
		public bool Handwheel
		{
			get
			{
				GetValue(7);
				return miHandwheel;
			}
			set
			{
				miHandwheel = value;
				RecomputeAxisProperty();
			}
		}
		bool miReferenceSwitch;
		[OrderAttribute(104)]
		public bool ReferenceSwitch
		{
			get
			{
				GetValue(8);
				return miReferenceSwitch;
			}
			set
			{
				miReferenceSwitch = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Held in bit 9 of AxisProperty.
		/// </summary>
		bool miModulo360SyncAxis;
		[OrderAttribute(111)]
		public bool Modulo360SyncAxis
		{
			get
			{
				GetValue(9);
				return miModulo360SyncAxis;
			}
			set
			{
				miModulo360SyncAxis = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Held in bit 10 of AxisProperty.
		/// </summary>
		bool miSyncAxisWithAbsEncoder;
		[OrderAttribute(118)]
		public bool SyncAxisWithAbsEncoder
		{
			get
			{
				GetValue(10);
				return miSyncAxisWithAbsEncoder;
			}
			set
			{
				miSyncAxisWithAbsEncoder = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Inverted like LimitSwitch: bit 11 is set only when this is false.
		/// </summary>
		bool miSpeedLimitInControl = true;
		[OrderAttribute(125)]
		public bool SpeedLimitControl
		{
			get
			{
				GetValue(11);
				return miSpeedLimitInControl;
			}
			set
			{
				miSpeedLimitInControl = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Inverted: bit 12 is set only when this is false.
		/// </summary>
		bool miAxisLetter = true;
		[OrderAttribute(132)]
		public bool AxisLetter
		{
			get
			{
				GetValue(12);
				return miAxisLetter;
			}
			set
			{
				miAxisLetter = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Not inverted: bit 13 is set when true. The true initializer does not reach mAxisProperty
		/// until some flag setter runs, and a read before that decodes bit 13 from whatever the
		/// mask holds.
		/// </summary>
		bool miSystemControlledAxisReference = true;
		[RegenAttribute]
		[OrderAttribute(139)]
		public bool SystemControlledAxisReference
		{
			get
			{
				GetValue(13);
				return miSystemControlledAxisReference;
			}
			set
			{
				miSystemControlledAxisReference = value;
				RecomputeAxisProperty();
			}
		}
		/// <summary>
		/// Selects AxisAddrArr in Filter and decides whether the analog-only settings apply.
		/// </summary>
		EAxisAddress mAxisAdress;
		[RegenAttribute]
		[OrderAttribute(146)]
		public EAxisAddress AxisConnection
		{
			get => mAxisAdress;
			set => mAxisAdress = value;
		}
		int mAxisAddressValue;
		[OrderAttribute(150)]
		public int AxisAddress
		{
			get => mAxisAddressValue;
			set => mAxisAddressValue = value;
		}
		/// <summary>
		/// Set only by Filter when it is asked about "AxisAddress": 16 for analog, 48 for CAN, 64
		/// for EtherCAT or virtual.
		/// </summary>
		int mAxisAddrArr;
		[SkipAttribute]
		[OrderAttribute(154)]
		public int AxisAddrArr
		{
			get => mAxisAddrArr;
			set => mAxisAddrArr = value;
		}
		int mSyncConnection;
		[OrderAttribute(158)]
		public int SyncConnection
		{
			get => mSyncConnection;
			set => mSyncConnection = value;
		}
		double mInterpolationFilterTime;
		[OrderAttribute(162)]
		[TimeInSAttribute]
		public double InterpolationFilterTime
		{
			get => mInterpolationFilterTime;
			set => mInterpolationFilterTime = value;
		}
		double mMaxLaserPower;
		[PowerAttribute]
		[OrderAttribute(166)]
		public double MaxLaserPower
		{
			get => mMaxLaserPower;
			set => mMaxLaserPower = value;
		}
		double mAveragePower;
		[PowerAttribute]
		[OrderAttribute(170)]
		public double AveragePower
		{
			get => mAveragePower;
			set => mAveragePower = value;
		}
		/// <summary>
		/// Packed flag word behind all fourteen flag properties; assigning AxisProperty directly
		/// changes what every flag getter returns next. GetValue expects it within 0 to 16383.
		/// </summary>
		int mAxisProperty;
		[SkipAttribute]
		[OrderAttribute(174)]
		public int AxisProperty
		{
			get => mAxisProperty;
			set => mAxisProperty = value;
		}
		/// <summary>
		/// Declared range 0 to 2, like the two encoder monitoring settings below; the setter stores
		/// any value as given.
		/// </summary>
		int mEncoderFaultDetectUS;
		[GroupSettings(GroupSettingsAttribute.EGroup.Encoder)]
		[RangeAttribute(0, 2)]
		[OrderAttribute(186)]
		public int EncoderFaultDetectUS
		{
			get => mEncoderFaultDetectUS;
			set => mEncoderFaultDetectUS = value;
		}
		int mEncoderMonitoringUA0;
		[RangeAttribute(0, 2)]
		[OrderAttribute(190)]
		public int EncoderMonitoringUA0
		{
			get => mEncoderMonitoringUA0;
			set => mEncoderMonitoringUA0 = value;
		}
		int mEncoderMonitoringUA1UA2;
		[RangeAttribute(0, 2)]
		[OrderAttribute(195)]
		public int EncoderMonitoringUA1UA2
		{
			get => mEncoderMonitoringUA1UA2;
			set => mEncoderMonitoringUA1UA2 = value;
		}
		double mAnalogOffsetCompensation;
        [GroupSettings(GroupSettingsAttribute.EGroup.ServoPrecision)]
        [OrderAttribute(199)]
		[VoltageInmVAttribute]
		public double AnalogOffsetCompensation
		{
			get => mAnalogOffsetCompensation;
			set => mAnalogOffsetCompensation = value;
		}
		double mAnalogQuickStopTime;
		[TimeInMSAttribute]
		[OrderAttribute(203)]
		public double AnalogQuickStopTime
		{
			get => mAnalogQuickStopTime;
			set => mAnalogQuickStopTime = value;
		}
		double mPositionControllerKP;
		[OrderAttribute(207)]
		public double PositionControllerKP
		{
			get => mPositionControllerKP;
			set => mPositionControllerKP = value;
		}
		double mPositionControllerKF;
		[OrderAttribute(211)]
		public double PositionControllerKF
		{
			get => mPositionControllerKF;
			set => mPositionControllerKF = value;
		}
		double mPositionControllerKB;
		[OrderAttribute(215)]
		public double PositionControllerKB
		{
			get => mPositionControllerKB;
			set => mPositionControllerKB = value;
		}
		double mPositionControllerTV;
		[OrderAttribute(219)]
		public double PositionControllerTV
		{
			get => mPositionControllerTV;
			set => mPositionControllerTV = value;
		}
		double mPositionControllerTN;
		[OrderAttribute(223)]
		[TimeInSAttribute]
		public double PositionControllerTN
		{
			get => mPositionControllerTN;
			set => mPositionControllerTN = value;
		}
		int mPositionControllerMode;
		[RangeAttribute(0, 5)]
		[OrderAttribute(227)]
		public int PositionControllerMode
		{
			get => mPositionControllerMode;
			set => mPositionControllerMode = value;
		}
		/// <summary>
		/// The declared upper bound 4.294967296E9 equals 2^32.
		/// </summary>
		double mIncrementsPerDistance;
		[GroupSettings(GroupSettingsAttribute.EGroup.Machine)]
		[OrderAttribute(231)]
		[RangeAttribute(0, 4.29496729600000E9)]
		public double IncrementsPerDistance
		{
			get => mIncrementsPerDistance;
			set => mIncrementsPerDistance = value;
		}
		EDirection mCountDirection;
		[OrderAttribute(235)]
		public EDirection CountDirection
		{
			get => mCountDirection;
			set => mCountDirection = value;
		}
		double mDistance;
		[LengthAttribute]
		[OrderAttribute(239)]
		public double Distance
		{
			get => mDistance;
			set => mDistance = value;
		}
		bool mSoftwareLimitActive;
		[GroupSettings(GroupSettingsAttribute.EGroup.LimitSwitch)]
		[OrderAttribute(243)]
		public bool SoftwareLimitActive
		{
			get => mSoftwareLimitActive;
			set => mSoftwareLimitActive = value;
		}
		double mSoftwareLimitNegative;
		[LengthAttribute]
		[OrderAttribute(247)]
		public double SoftwareLimitNegative
		{
			get => mSoftwareLimitNegative;
			set => mSoftwareLimitNegative = value;
		}
		double mSoftwareLimitPositive;
		[LengthAttribute]
		[OrderAttribute(251)]
		public double SoftwareLimitPositive
		{
			get => mSoftwareLimitPositive;
			set => mSoftwareLimitPositive = value;
		}
		int mLagDistanceErrorLimit;
		[LengthAttribute]
		[OrderAttribute(255)]
		public int LagDistanceErrorLimit
		{
			get => mLagDistanceErrorLimit;
			set => mLagDistanceErrorLimit = value;
		}
		int mLagCountErrorLimit;
		[OrderAttribute(259)]
		public int LagCountErrorLimit
		{
			get => mLagCountErrorLimit;
			set => mLagCountErrorLimit = value;
		}
		double mExactStopLagWindow;
		[LengthAttribute]
		[OrderAttribute(263)]
		public double ExactStopLagWindow
		{
			get => mExactStopLagWindow;
			set => mExactStopLagWindow = value;
		}
		double mExactStopTimeWindow;
		[TimeInSAttribute]
		[OrderAttribute(267)]
		public double ExactStopTimeWindow
		{
			get => mExactStopTimeWindow;
			set => mExactStopTimeWindow = value;
		}
		EHomingSequence mHomingDirectionAndSequence;
		[GroupSettings(GroupSettingsAttribute.EGroup.Homing)]
        [RegenAttribute]
        [OrderAttribute(271)]
		public EHomingSequence HomingDirectionAndSequence
		{
			get => mHomingDirectionAndSequence;
			set => mHomingDirectionAndSequence = value;
		}
		double mHomingOffset;
		[LengthAttribute]
		[OrderAttribute(275)]
		public double HomingOffset
		{
			get => mHomingOffset;
			set => mHomingOffset = value;
		}
		EHomingMode mHomingMode;
		[RegenAttribute]
		[OrderAttribute(279)]
		public EHomingMode HomingMode
		{
			get => mHomingMode;
			set => mHomingMode = value;
		}
		/// <summary>
		/// Starts as SetCurrentPosition, while HomingMode starts as the enum default,
		/// HomeSwitchAndZeroPulse (0).
		/// </summary>
		EHomingMode mDriveHomingMode = EHomingMode.SetCurrentPosition;
		[OrderAttribute(283)]
		public EHomingMode DriveHomingMode
		{
			get => mDriveHomingMode;
			set => mDriveHomingMode = value;
		}
		EDirection mHomingDirection;
		[OrderAttribute(287)]
		public EDirection HomingDirection
		{
			get => mHomingDirection;
			set => mHomingDirection = value;
		}
		double mHomingVelocity1;
		[SpeedInMAttribute]
		[OrderAttribute(291)]
		public double HomingVelocity1
		{
			get => mHomingVelocity1;
			set => mHomingVelocity1 = value;
		}
		double mHomingAcceleration1;
		[AccDecAttribute]
		[OrderAttribute(295)]
		public double HomingAcceleration1
		{
			get => mHomingAcceleration1;
			set => mHomingAcceleration1 = value;
		}
		double mHomingVelocity2;
		[SpeedInMAttribute]
		[OrderAttribute(299)]
		public double HomingVelocity2
		{
			get => mHomingVelocity2;
			set => mHomingVelocity2 = value;
		}
		double mHomingAcceleration2;
		[AccDecAttribute]
		[OrderAttribute(303)]
		public double HomingAcceleration2
		{
			get => mHomingAcceleration2;
			set => mHomingAcceleration2 = value;
		}
		double mModalVelocity;
		[SpeedInMAttribute]
		[GroupSettings(GroupSettingsAttribute.EGroup.Motion)]
		[OrderAttribute(307)]
		public double ModalVelocity
		{
			get => mModalVelocity;
			set => mModalVelocity = value;
		}
		double mVelocity;
		[SpeedInMAttribute]
		[OrderAttribute(311)]
		public double Velocity
		{
			get => mVelocity;
			set => mVelocity = value;
		}
		double mAcceleration;
		[AccDecAttribute]
		[OrderAttribute(315)]
		public double Acceleration
		{
			get => mAcceleration;
			set => mAcceleration = value;
		}
		double mDeceleration;
		[AccDecAttribute]
		[OrderAttribute(319)]
		public double Deceleration
		{
			get => mDeceleration;
			set => mDeceleration = value;
		}
		double mRampTime;
		[TimeInMSAttribute]
		[OrderAttribute(323)]
		public double RampTime
		{
			get => mRampTime;
			set => mRampTime = value;
		}
		double mBacklashCompensation;
		[GroupSettings(GroupSettingsAttribute.EGroup.SynchronousAxisOptions)]
		[LengthAttribute]
		[OrderAttribute(327)]
		public double BacklashCompensation
		{
			get => mBacklashCompensation;
			set => mBacklashCompensation = value;
		}
		double mSynchronousOffset;
		[GroupSettings(GroupSettingsAttribute.EGroup.SynchronousAxis)]
		[LengthAttribute]
		[OrderAttribute(331)]
		public double SynchronousOffset
		{
			get => mSynchronousOffset;
			set => mSynchronousOffset = value;
		}
		double mSynchronousPositionDeviation;
		[LengthAttribute]
		[OrderAttribute(335)]
		public double SynchronousPositionDeviation
		{
			get => mSynchronousPositionDeviation;
			set => mSynchronousPositionDeviation = value;
		}
		int mHandwheelAssignment;
		[GroupSettings(GroupSettingsAttribute.EGroup.Handwheel)]
		[OrderAttribute(339)]
		public int HandwheelAssignment
		{
			get => mHandwheelAssignment;
			set => mHandwheelAssignment = value;
		}
		double mHandwheelFactor;
		[OrderAttribute(343)]
		public double HandwheelFactor
		{
			get => mHandwheelFactor;
			set => mHandwheelFactor = value;
		}

		/// <summary>
		/// Both commands delegate to the static EditMachineSettings; AddAxis passes nothing from
		/// this instance, while DeleteAxis identifies the axis only by its AxisName string.
		/// </summary>
		[CmdAttribute]
		[RegenAttribute]
		public void AddAxis() => EditMachineSettings.AddAxis();
		[CmdAttribute]
		public void DeleteAxis()
		{
			EditMachineSettings.DeleteAxis(AxisName);
        }

		/// <summary>
		/// Returns whether the property with the given name applies to this axis; names no rule
		/// matches return true. Reading AxisType and GantryAxis here decodes them from AxisProperty
		/// first. Example: an LPC1 axis on an analog connection gets false for
		/// PositionControllerKP, true for MaxLaserPower and false for Velocity.
		/// </summary>
		public bool Filter(string name)
		{
			// The modulo options apply only to rotary axes.
			if (name == "Modulo360Axis") return AxisType == EAxisType.RotaryAxis;
			if (name == "Modulo360AxisShortWay") return AxisType == EAxisType.RotaryAxis;
			// SyncConnection applies only while the gantry flag is set.
			if (name == "SyncConnection") return GantryAxis;
			// This branch only sets AxisAddrArr and does not return, so "AxisAddress" falls
			// through the lists below and yields true.
			if (name == "AxisAddress")
			{
				if (AxisConnection == EAxisAddress.AnalogAxis)
					AxisAddrArr = 16;
				else if (AxisConnection == EAxisAddress.CANAxis)
					AxisAddrArr = 48;
				else if (AxisConnection == EAxisAddress.EtherCATAxis)
					AxisAddrArr = 64;
				else if (AxisConnection == EAxisAddress.VirtualAxis)
					AxisAddrArr = 64;
			}
			// Controller and encoder settings apply only to analog connections, and never to the
			// LPC1 or LPC2 axes.
			var itemsfilter = new string[] { "EncoderFaultDetectUS", "EncoderMonitoringUA0", "EncoderMonitoringUA1UA2", "AnalogOffsetCompensation", "AnalogQuickStopTime", "PositionControllerKP", "PositionControllerKF", "PositionControllerKB", "PositionControllerTV", "PositionControllerTN", "PositionControllerMode",  "LagDistanceErrorLimit", "LagCountErrorLimit" };
			if (itemsfilter.Contains(name))
				return AxisConnection == EAxisAddress.AnalogAxis && AxisName != EAxisName.LPC1.ToString() && AxisName != EAxisName.LPC2.ToString();
			// The two power settings apply only to the LPC1 and LPC2 axes.
			if (name == "MaxLaserPower")
				return AxisName == EAxisName.LPC1.ToString() || AxisName == EAxisName.LPC2.ToString();
			if (name == "AveragePower")
				return AxisName == EAxisName.LPC1.ToString() || AxisName == EAxisName.LPC2.ToString();

			// Scaling, limit, homing, motion, synchronous and handwheel settings are excluded only
			// for the two LPC axes, whatever the connection.
			itemsfilter = new string[] { 
				"InterpolationFilterTime", "IncrementsPerDistance", "CountDirection", "Distance", "SoftwareLimitNegative", "SoftwareLimitPositive", "ExactStopLagWindow", "ExactStopTimeWindow", "HomingAcceleration1", 
				"HomingAcceleration2", "HomingVelocity1", "HomingVelocity2", "HomingMode", "DriveHomingMode", "HomingOffset", "HomingDirectionAndSequence", "HomingDirection", "ModalVelocity", "Velocity", "Acceleration", "Deceleration", "RampTime", "BacklashCompensation",
				"SynchronousOffset", "SynchronousPositionDeviation", "HandwheelAssignment", "HandwheelFactor", "SoftwareLimitActive"
			};
			if (itemsfilter.Contains(name))
				return AxisName != EAxisName.LPC1.ToString() && AxisName != EAxisName.LPC2.ToString();
			return true;
		}

		/// <summary>
		/// Decodes one bit of AxisProperty into its backing field or fields. Example: AxisProperty
		/// 8195 (8192 + 2 + 1) gives "10000000000011"; after reversal, idx 0 yields RotaryAxis, idx
		/// 1 yields LimitSwitch false and idx 13 yields SystemControlledAxisReference true.
		/// </summary>
		private void GetValue(int idx)
		{
			// interpret AxisProperty and get the corresponding bits.
			var binString = Convert.ToString(AxisProperty, 2).PadLeft(14);
			int[] bits = new int[14];
			int i = 0;
			foreach (var c in binString)
			{
				if (c == ' ')
					bits[i] = 0;
				else
					bits[i] = int.Parse(c.ToString());
				i++;
			}
			// The string has the highest bit first, so reversing it makes bits[k] hold bit k.
			bits = bits.Reverse().ToArray();
			// Guards indexes 14 and up; the getters pass only 0 to 13.
			if (idx >= bits.Length)
				return;
			int val = bits[idx];
			// Indexes 3 and 5 have no case of their own: they are read only as partners of 2 and
			// 4.
			switch (idx)
			{
				case 0:
					mAxisType = val == 0 ? EAxisType.LinearAxis : EAxisType.RotaryAxis;
					break;
				case 1:
					miEndSwitch = val == 0;
					break;
				case 2:
					// idx is reused to hold bit 3; the four combinations of bits 2 and 3 set the
					// spindle and measurement fields together.
					idx = bits[3];
					if (val == 1 && idx == 1)
					{
						miSpindle = miMeasurementAxis = true;
					}
					else if (val == 1 && idx == 0)
					{
						miSpindle = true;
						miMeasurementAxis = false;
					}
					else if (val == 0 && idx == 1)
					{
						miSpindle = false;
						miMeasurementAxis = true;
					}
					else if (val == 0 && idx == 0)
						miSpindle = miMeasurementAxis = false;
					break;
				case 4:
					// idx is reused to hold bit 5. With bit 4 clear and bit 5 set, no branch
					// matches, and both modulo fields keep their previous values.
					idx = bits[5];
					if (val == 1 && idx == 1)
					{
						miModulo360Axis = miModulo360AxisShortWay = true;
					}
					else if (val == 1 && idx == 0)
					{
						miModulo360Axis = true;
						miModulo360AxisShortWay = false;
					}
					else if (val == 0 && idx == 0)
						miModulo360Axis = miModulo360AxisShortWay = false;
					break;
				case 6:
					miGantryAxis = val == 1;
					break;
				case 7:
					miHandwheel = val == 1;
					break;
				case 8:
					miReferenceSwitch = val == 1;
					break;
				case 9:
					miModulo360SyncAxis = val == 1;
					break;
				case 10:
					miSyncAxisWithAbsEncoder = val == 1;
					break;
				// Bits 11 and 12 are inverted: a clear bit means the flag is true.
				case 11:
					miSpeedLimitInControl = val == 0;
					break;
				case 12:
					miAxisLetter = val == 0;
					break;
				case 13:
					miSystemControlledAxisReference = val == 1;
					break;
			}
		}

		/// <summary>
		/// Rebuilds the whole mask from the backing fields rather than the getters, so it does not
		/// decode first; each flag setter stores its field and then calls this. Example: rotary,
		/// LimitSwitch true, gantry, SpeedLimitControl and AxisLetter true,
		/// SystemControlledAxisReference true and the rest false gives 1 + 64 + 8192 = 8257.
		/// </summary>
		private void RecomputeAxisProperty()
		{
			int val = -1;
			// 0x0001 (bit 0)  rotary axis
			// 0x0002 (bit 1)  enable limit switch monitoring
			// 0x0004 (bit 2)  spindle  (CLB)
			// 0x0008 (bit 3)  measuring system
			// 0x0010 (bit 4)  Modulo360
			// 0x0020 (bit 5)  Modulo360, shortest way
			// 0x0040 (bit 6)  gantry base axis
			// 0x0080 (bit 7)  Handwheel axis
			// 0x0100 (bit 8)  reference Switch
			// 0x0200 (bit 9)  absolute encoders
			// 0x0400 (bit 10) synchronized axis with absolute encoder
			// 0x0800 (bit 11) no speed limit in control (CLB)
			// 0x1000 (bit 12) no axis letter in G code  (CLB)
			// 0x2000 (bit 13) reference axis is in system
			if (mAxisType == EAxisType.LinearAxis)
				val = 0;
			else if (mAxisType == EAxisType.RotaryAxis)
				val = 1;
			// Inverted: 2 is added only when LimitSwitch is false.
			if (!miEndSwitch)
				val += 2;
			// 12 sets bits 2 and 3 together when the axis is both spindle and measurement axis.
			if (miSpindle && !miMeasurementAxis)
				val += 4;
			else if (miMeasurementAxis && !miSpindle)
				val += 8;
			else if (miSpindle && miMeasurementAxis)
				val += 12;
			// A short-way flag alone still adds 48, which sets bit 4 too, so Modulo360Axis reads
			// back as true afterwards.
			if (miModulo360Axis && !miModulo360AxisShortWay)
				val += 16;
			else if (!miModulo360Axis && miModulo360AxisShortWay)
				val += 48;
			else if (miModulo360Axis && miModulo360AxisShortWay)
				val += 48;
			if (miGantryAxis)
				val += 64;
			if (miHandwheel)
				val += 128;
			if (miReferenceSwitch)
				val += 256;
			if (miModulo360SyncAxis)
				val += 512;
			if (miSyncAxisWithAbsEncoder)
				val += 1024;
			// Bits 11 and 12 are added when their flags are false.
			if (!miSpeedLimitInControl)
				val += 2048;
			if (!miAxisLetter)
				val += 4096;
			if (miSystemControlledAxisReference)
				val += 8192;
			mAxisProperty = val;
		}
		/// <summary>
		/// Returns false for null or for any object that is not an AxisSettings. Reading the flag
		/// properties here decodes the fields of both objects from their AxisProperty. Doubles are
		/// compared with ==, so they must match exactly, and AxisNameWithIdx and AxisAddrArr take
		/// no part in the comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			AxisSettings actSettings = obj as AxisSettings;
			if (actSettings == null)
				return false;

			if (actSettings.Acceleration == this.Acceleration &&
			actSettings.AnalogOffsetCompensation == this.AnalogOffsetCompensation &&
			actSettings.AnalogQuickStopTime == this.AnalogQuickStopTime &&
			actSettings.EncoderFaultDetectUS == this.EncoderFaultDetectUS &&
			actSettings.EncoderMonitoringUA0 == this.EncoderMonitoringUA0 &&
			actSettings.EncoderMonitoringUA1UA2 == this.EncoderMonitoringUA1UA2 &&
			actSettings.ExactStopLagWindow == this.ExactStopLagWindow &&
			actSettings.ExactStopTimeWindow == this.ExactStopTimeWindow &&
			actSettings.HomingAcceleration1 == this.HomingAcceleration1 &&
			actSettings.HomingAcceleration2 == this.HomingAcceleration2 &&
			actSettings.HomingMode == this.HomingMode &&
			actSettings.DriveHomingMode == this.DriveHomingMode &&
			actSettings.HomingVelocity1 == this.HomingVelocity1 &&
			actSettings.HomingVelocity2 == this.HomingVelocity2 &&
			actSettings.LagCountErrorLimit == this.LagCountErrorLimit &&
			actSettings.LagDistanceErrorLimit == this.LagDistanceErrorLimit &&
			actSettings.PositionControllerKB == this.PositionControllerKB &&
			actSettings.PositionControllerKF == this.PositionControllerKF &&
			actSettings.PositionControllerKP == this.PositionControllerKP &&
			actSettings.PositionControllerMode == this.PositionControllerMode &&
			actSettings.PositionControllerTN == this.PositionControllerTN &&
			actSettings.PositionControllerTV == this.PositionControllerTV &&
			actSettings.AxisName == this.AxisName &&
			actSettings.BacklashCompensation == this.BacklashCompensation &&
			actSettings.Deceleration == this.Deceleration &&
			actSettings.Distance == this.Distance &&
			actSettings.ExactStopLagWindow == this.ExactStopLagWindow &&
			actSettings.ExactStopTimeWindow == this.ExactStopTimeWindow &&
			actSettings.HandwheelAssignment == this.HandwheelAssignment &&
			actSettings.HandwheelFactor == this.HandwheelFactor &&
			actSettings.HomingDirectionAndSequence == this.HomingDirectionAndSequence &&
			actSettings.HomingDirection == this.HomingDirection &&
			actSettings.HomingOffset == this.HomingOffset &&
			actSettings.IncrementsPerDistance == this.IncrementsPerDistance &&
			actSettings.CountDirection == this.CountDirection &&
			actSettings.InterpolationFilterTime == this.InterpolationFilterTime &&
			actSettings.ModalVelocity == this.ModalVelocity &&
			actSettings.RampTime == this.RampTime &&
			actSettings.SoftwareLimitNegative == this.SoftwareLimitNegative &&
			actSettings.SoftwareLimitPositive == this.SoftwareLimitPositive &&
			actSettings.SynchronousOffset == this.SynchronousOffset &&
			actSettings.SynchronousPositionDeviation == this.SynchronousPositionDeviation &&
			actSettings.Velocity == this.Velocity &&
			actSettings.AxisConnection == this.AxisConnection &&
			actSettings.AxisAddress == this.AxisAddress &&
			actSettings.AxisLetter == this.AxisLetter &&
			actSettings.AxisProperty == this.AxisProperty &&
			actSettings.AxisType == this.AxisType &&
			actSettings.LimitSwitch == this.LimitSwitch &&
			actSettings.GantryAxis == this.GantryAxis &&
			actSettings.Handwheel == this.Handwheel &&
			actSettings.MeasurementAxis == this.MeasurementAxis &&
			actSettings.Modulo360Axis == this.Modulo360Axis &&
			actSettings.Modulo360AxisShortWay == this.Modulo360AxisShortWay &&
			actSettings.Modulo360SyncAxis == this.Modulo360SyncAxis &&
			actSettings.ReferenceSwitch == this.ReferenceSwitch &&
			actSettings.SpeedLimitControl == this.SpeedLimitControl &&
			actSettings.Spindle == this.Spindle &&
			actSettings.SyncAxisWithAbsEncoder == this.SyncAxisWithAbsEncoder &&
			actSettings.SyncConnection == this.SyncConnection &&
			actSettings.MaxLaserPower == this.MaxLaserPower &&
			actSettings.SoftwareLimitActive == this.SoftwareLimitActive &&
			actSettings.AveragePower == this.AveragePower &&
			actSettings.SystemControlledAxisReference == this.SystemControlledAxisReference)
				return true;

			return false;
		}
		/// <summary>
		/// Keeps the default object hash from the base class instead of combining the compared
		/// values.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
