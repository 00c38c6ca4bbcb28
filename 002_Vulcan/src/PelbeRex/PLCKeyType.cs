/*
 * Holds one PLC key's settings as a plain property bag; each property only reads or writes its own
 * backing field, with no validation or links between fields.
 */
using CUILib;
namespace PelbeRex 
{
	public class PLCKeyType
	{
		public enum EPLCKeyState
		{
			MachineControl,
			ProgramSelection,
			PalletControl,
			ServiceProgram,
			None
		}

		/// <summary>
		/// Both addresses are signed 16-bit shorts, so any value above 32767 cannot be stored here
		/// without a cast that wraps.
		/// </summary>
		short mAckAddress;
		internal short AckAddress
		{
			get{return mAckAddress;}
			set{mAckAddress=value;}
		}

		short mDPRAddress;
		internal short DPRAddress
		{
			get{return mDPRAddress;}
			set{mDPRAddress=value;}
		}

		int mIndex;
		internal int Index
		{
			get{return mIndex;}
			set{mIndex=value;}
		}

		string mName;
		public string Name
		{
			get{return mName;}
			set{mName=value;}
		}

		EPLCKeyState mType;
		public EPLCKeyState Type
		{
			get{return mType;}
			set{mType=value;}
		}

		string mFunction;
		public string Function
		{
			get{return mFunction;}
			set{mFunction=value;}
		}

		string mText2;
		internal string Text2
		{
			get{return mText2;}
			set{mText2=value;}
		}

		int mTextId;
		internal int TextId
		{
			get{return mTextId;}
			set{mTextId=value;}
		}
	}
}
