namespace CAMLib
{
    /// <summary>
    /// Axis definition, description of axis
    /// </summary>
    public class AxisDef
    {
        public EAxis Name;
        public double MinLimit;
        public double MaxLimit;
        public double Velocity;


        /// <summary>
        /// Note the parameter order: maxLimit comes before minLimit, so named arguments are
        /// clearer, as in MachineDef.
        /// </summary>
        public AxisDef(EAxis name, double maxLimit, double minLimit = 0)
        {
            Name = name;
            MinLimit = minLimit;
            MaxLimit = maxLimit;
            // Every axis starts with a fixed velocity of 100.
            Velocity = 100;
        }
    }

    /// <summary>
    /// Machine definition
    /// </summary>
    public class MachineDef
    {
        #region Member variables

        /// <summary>
        /// Default travel ranges for X, Y and Z, from 0 to 3000, 1500 and 130.
        /// </summary>
        public AxisDef X = new AxisDef(EAxis.X, maxLimit: 3000, minLimit: 0);
        public AxisDef Y = new AxisDef(EAxis.Y, maxLimit: 1500, minLimit: 0);
        public AxisDef Z = new AxisDef(EAxis.Z, maxLimit: 130, minLimit: 0);

        #endregion

        #region Properties

        /// <summary>
        /// Machine Id. Typically unique id associated with machine.
        /// </summary>
        public string Id;

        public string Name;

        /// <summary>
        /// Special features of the machine.
        /// </summary>
        public ESplMachineFeatures SplFeatures = ESplMachineFeatures.None;

        public double OverrideMax = 100;

        #endregion

        #region Construction
        #endregion

        #region Public Methods
        #endregion
    }
}
