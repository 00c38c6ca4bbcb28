/*
 * Holds one entry of the NC, LumiMeasure or MK logs: its timestamp text, id, error number and
 * message.
 */
using System;

namespace CAMLib
{
    public class NCError
    {
        public NCError(string time, int id, string errNum, string errMsg)
        {
            DateTime = time;
            Id = id;
            ErrorNumber = errNum;
            ErrorMsg = errMsg;
        }

        public string DateTime { get; set; }
        public int Id { get; set; }
        public string ErrorNumber { get; set; }
        public string ErrorMsg { get; set; }
    }
}
