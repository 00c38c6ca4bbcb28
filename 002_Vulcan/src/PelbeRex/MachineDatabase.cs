/*
 * Holds two machine-database settings, a Varimode flag and a DatabaseType choice, each tagged with
 * its own GroupSettings number.
 */
using Flux.API;

namespace PelbeRex
{
    public class MachineDatabase
    {
        private bool miVarimode;
        [GroupSettings(1000)]
        public bool Varimode
        {
            get { return miVarimode; }
            set { miVarimode = value; }
        }

        public enum EDatabaseType
        {
            Default,
            TrumpfLTT
        }
        private EDatabaseType mDatabaseType;
        [GroupSettings(5035)]
        public EDatabaseType DatabaseType
        {
            get { return mDatabaseType; }
            set { mDatabaseType = value; }
        }


       
        public override bool Equals(object obj)
        {
            // Only Varimode is compared, so instances that differ just in DatabaseType are equal.
            // A null or differently typed argument throws rather than returning false.
            MachineDatabase machineDatabase = (MachineDatabase)obj;
            if (machineDatabase.Varimode == Varimode) return true;
            else return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
