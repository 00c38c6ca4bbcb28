/*
 * Holds end-of-cut options as bit flags behind bool properties, and formats them together with the
 * end ID into an EM command string.
 */
using System;

namespace CAMLib
{
	public class NCLaserEndMethod
	{
		[Flags]
		private enum EEndOptions
		{
			Frogjump	= 0b001,
			FreezeHC	= 0b010,
			Endparam	= 0b100,
			Beam		= 0b_1000
		}
		private EEndOptions	mEndOptions;

		public string					Value { set; get; }
		public int						LineNum { set; get; }
		public EZRetract				EndID { set; get; }

		public bool Frogjump
		{
			set
			{
				if (value)
					mEndOptions |= EEndOptions.Frogjump;
				else
					mEndOptions &= ~EEndOptions.Frogjump;
			}
			get => ((mEndOptions & EEndOptions.Frogjump) != 0);
		}

		public bool FreezeHC
		{
			set
			{
				if (value)
					mEndOptions |= EEndOptions.FreezeHC;
				else
					mEndOptions &= ~EEndOptions.FreezeHC;
			}
			get => ((mEndOptions & EEndOptions.FreezeHC) != 0);
		}

		public bool Endparam
		{
			set
			{
				if (value)
					mEndOptions |= EEndOptions.Endparam;
				else
					mEndOptions &= ~EEndOptions.Endparam;
			}
			get => ((mEndOptions & EEndOptions.Endparam) != 0);
		}

		public bool Beam
		{
			set
			{
				if (value)
					mEndOptions |= EEndOptions.Beam;
				else
					mEndOptions &= ~EEndOptions.Beam;
			}
			get => ((mEndOptions & EEndOptions.Beam) != 0);
		}

		public string GetValue()
		{
			// Endparam, FreezeHC and Frogjump are read in that order as a three-digit binary
			// number; for example, true, false, true gives 101, which is 5.
			int		optionBit = Convert.ToInt32($"{Convert.ToInt32(Endparam)}{Convert.ToInt32(FreezeHC)}{Convert.ToInt32(Frogjump)}", 2);
			int		beamBit = Convert.ToInt32(Beam);

			// Beam is emitted as a separate digit, so EndID 2, option 5 and Beam set yield
			// EM=2.510. The Value property is not updated here.
			return $"EM={(int)EndID}.{optionBit}{beamBit}0";
		}
	}
}
