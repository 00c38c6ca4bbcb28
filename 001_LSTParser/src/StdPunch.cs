/*
 * Two kinds of IPunch. StdPunch keeps a numeric type and a float parameter list, which
 * Job.GetPunchParameters looks up by id. CustomPunch keeps an id and a raw byte payload.
 */
using System.Collections.Generic;

namespace LSTParser
{
    class StdPunch: IPunch
    {
        private string mId;
        private int mPunchType;
        private List<float> mParameters;

        private StdPunch()
        {
        }

        public StdPunch(string id, int punchType, List<float> parameters)
        {
            mId = id;
            mPunchType = punchType;
            // The list reference is stored as given, so the caller and this punch share the same
            // list.
            mParameters = parameters;
        }

        public string Id
        {
            get { return mId; }
        }

        public List<float> Parameters
        {
            get { return mParameters; }
        }

        public int PunchType
        {
            get { return mPunchType; }
        }
    }

    class CustomPunch: IPunch
    {
        private string mId;
        private byte[] mBytes;

        private CustomPunch()
        {
        }

        public CustomPunch(string id, byte[] bytes)
        {
            mId = id;
            mBytes = bytes;
        }

        public string Id
        {
            get { return mId; }
        }
    }
}
