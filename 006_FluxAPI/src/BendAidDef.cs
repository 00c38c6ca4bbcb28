/*
 * Exposes an internal Flux.BendAidDef through a public wrapper whose properties forward to the
 * wrapped object. Range and table values are converted into new public DRange and Bound2 instances
 * on each read. Wrap turns a null input into null rather than into a wrapper, and equality and
 * hashing defer to the wrapped object.
 */
namespace Flux.API
{
    public class BendAidDef
    {
        internal readonly Flux.BendAidDef Q;

        public enum EKind
        {
            NIL,
            B23_5085,
            B23_5170,
            B23_5320,
            TB8000_1500,
            TB8000_3000,
            TB8000_3000NT,
            TB8000_1000_B36,
            /// <summary>
            /// Explicitly 9, so value 8 is skipped; without it this member would be 8, and
            /// TB8000_2000N_B36 continues at 10.
            /// </summary>
            TB8000_3000N_B36 = 9,
            TB8000_2000N_B36,
            TB8000_2000NT,
            /// <summary>
            /// Follows the last kind, so it evaluates to 12.
            /// </summary>
            _Last
        }

        public EKind Kind => Q.Kind;

        protected internal BendAidDef(Flux.BendAidDef q)
        {
            Q = q;
        }

        internal static BendAidDef Wrap(Flux.BendAidDef q)
        {
            if (q != null)
            {
                return new BendAidDef(q);
            }

            return null;
        }
    
        public override string ToString() { return Q.ToString(); }
        public override int GetHashCode() { return Q.GetHashCode(); }
        public override bool Equals(object obj)
        {
            BendAidDef q = obj as BendAidDef;
            // Compares the wrapped objects, so two separate wrappers around equal internals are
            // equal.
            return q != null && q.Q.Equals(Q);
        }
        
        public bool AdvancedControl => Q.AdvancedControl;
        public bool CanChangeForwardSpeed => Q.CanChangeForwardSpeed;
        public bool CanStopAtReturn => Q.CanStopAtReturn;
        public DRange DieHeight => new DRange(Q.DieHeight);
        public DRange DieV => new DRange(Q.DieV);
        public float MaxAngle => Q.MaxAngle;
        public float Payload => Q.Payload;
        public float Speed => Q.Speed;
        public DRange XExtent => new DRange(Q.XExtent);
        public Bound2 Table => new Bound2(Q.Table);

        [System.Obsolete("Use LoadMech (int, double, double) instead")]
        public Mechanism LoadMech(int index, double dz) { return Mechanism.Wrap(Q.LoadMech(index, dz)); }
        
        public Mechanism LoadMech(int index, double dy, double dzCarriage) { return Mechanism.Wrap(Q.LoadMech(index, dy, dzCarriage)); }
    }
}
