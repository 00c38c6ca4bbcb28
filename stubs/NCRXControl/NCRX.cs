// Stand-in for the controller's NCRX control (NCRXControl.NCRX): keeps written P-fields in memory.
using System;
using System.Collections.Generic;

namespace NCRXControl
{
    public class NCRX
    {
        private readonly Dictionary<int, double> mPFields = new Dictionary<int, double>();

        public event Action<int, string, string, string> OnErrorMsg;
        public event Action<string, string, int> OnTransferStateMsg;
        public event Action<byte, byte, byte, object> OnPLCMsg;
        public event Action<string, int> OnStateMsg;

        public string CNCName { get; private set; }

        public int Connect(string cncName)
        {
            CNCName = cncName;
            return 0;
        }

        public void DisConnect() => CNCName = null;

        public int ReadPField(int fieldNumber, ref double value)
        {
            if (CNCName == null) return -1;
            mPFields.TryGetValue(fieldNumber, out value);
            return 0;
        }

        public int WritePField(int fieldNumber, double value)
        {
            if (CNCName == null) return -1;
            mPFields[fieldNumber] = value;
            return 0;
        }

        public int WritePFieldArray(int count, object ids, object values)
        {
            if (CNCName == null) return -1;
            for (int i = 0; i < count; i++)
                mPFields[Convert.ToInt32(((Array)ids).GetValue(i))] = Convert.ToDouble(((Array)values).GetValue(i));
            return 0;
        }
    }
}
