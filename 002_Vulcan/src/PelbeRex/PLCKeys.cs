/*
 * Holds a settings object of 128 PLCKeyType values in twelve numbered groups, plus a display name.
 * Groups 1 to 11 each have properties F1 to F7 and S3 to S6, eleven per group. Group 12 stops
 * after F7 and has seven. Equals walks all 128 properties in order and compares their Type,
 * Function and Text2 members, so two instances match only when all three agree on every key.
 * GetPLCKeys finds the properties of one group by reflection using the "PLCKey{n}_" name prefix,
 * which makes the property names themselves part of how groups are read back.
 */
using System.Linq;

namespace PelbeRex

{

    /// <summary>
    /// There is no constructor, so each PLCKeyType backing field starts at the default value of its
    /// type and keeps it until a setter runs. The name field is the only one with an initializer.
    /// No getter or setter in the class checks, converts or caches a value; each passes it straight
    /// to or from its backing field.
    /// </summary>
    public class PLCKeys

    {


        #region Fields

        /// <summary>
        /// Every new instance starts with "PLC Keys". No other member reads this field, and Equals
        /// leaves it out, so two objects with different names can still compare equal.
        /// </summary>
        private string mName = "PLC Keys";

        #endregion

        #region Default Functions

        /// <summary>
        /// Name is the only property marked Skip. GetPLCKeys is unaffected by it, because it
        /// selects properties by name prefix alone, and "Name" never begins with "PLCKey".
        /// </summary>
        [Skip]
        public string Name
        {
            // Returns the stored name as it is, which can be null or empty if the setter was given
            // such a value.
            get { return this.mName; }
            // Stores the value without any check, so null and empty strings are kept as given.
            set { this.mName = value; }
        }
        #endregion

        #region Field Parameter Functions

        /// <summary>
        /// Backing field for the first key of group 1. Like every key field here it has no
        /// initializer, so until PLCKey1_F1 is set it holds the default of PLCKeyType.
        /// </summary>
        private PLCKeyType mPLCKey1_F1;
        /// <summary>
        /// GroupSettings values rise by one per group, from 5009 here to 5020 on group 12. An
        /// attribute attaches only to the member that follows it, so each group's F1 property is
        /// the only one carrying a number, and the other properties of the group carry no
        /// attribute.
        /// </summary>
        [GroupSettings(5009)]
        public PLCKeyType PLCKey1_F1
        {
            // Returns the backing field directly and creates nothing on first read, so a key that
            // was never set reads as the type's default value.
            get { return this.mPLCKey1_F1; }
            // Replaces the stored value outright. Equals and GetPLCKeys both read through the
            // getters on each call and cache nothing, so they see the change on their next run.
            set { this.mPLCKey1_F1 = value; }
        }

        private PLCKeyType mPLCKey1_F2;
        /// <summary>
        /// The remaining properties of group 1 have no attribute. Only their "PLCKey1_" prefix ties
        /// them to this group when GetPLCKeys filters by name.
        /// </summary>
        public PLCKeyType PLCKey1_F2
        {
            get { return this.mPLCKey1_F2; }
            set { this.mPLCKey1_F2 = value; }
        }

        private PLCKeyType mPLCKey1_F3;
        public PLCKeyType PLCKey1_F3
        {
            get { return this.mPLCKey1_F3; }
            set { this.mPLCKey1_F3 = value; }
        }

        private PLCKeyType mPLCKey1_F4;
        public PLCKeyType PLCKey1_F4
        {
            get { return this.mPLCKey1_F4; }
            set { this.mPLCKey1_F4 = value; }
        }

        private PLCKeyType mPLCKey1_F5;
        public PLCKeyType PLCKey1_F5
        {
            get { return this.mPLCKey1_F5; }
            set { this.mPLCKey1_F5 = value; }
        }

        private PLCKeyType mPLCKey1_F6;
        public PLCKeyType PLCKey1_F6
        {
            get { return this.mPLCKey1_F6; }
            set { this.mPLCKey1_F6 = value; }
        }

        /// <summary>
        /// F7 ends the F series in every group. In group 12 it is also the last key property of the
        /// class.
        /// </summary>
        private PLCKeyType mPLCKey1_F7;
        public PLCKeyType PLCKey1_F7
        {
            get { return this.mPLCKey1_F7; }
            set { this.mPLCKey1_F7 = value; }
        }

        /// <summary>
        /// The S series starts at S3 and ends at S6, and no S1 or S2 property exists. A group from
        /// 1 to 11 therefore has seven F properties and four S properties, eleven in all.
        /// </summary>
        private PLCKeyType mPLCKey1_S3;
        public PLCKeyType PLCKey1_S3
        {
            get { return this.mPLCKey1_S3; }
            set { this.mPLCKey1_S3 = value; }
        }

        private PLCKeyType mPLCKey1_S4;
        public PLCKeyType PLCKey1_S4
        {
            get { return this.mPLCKey1_S4; }
            set { this.mPLCKey1_S4 = value; }
        }

        private PLCKeyType mPLCKey1_S5;
        public PLCKeyType PLCKey1_S5
        {
            get { return this.mPLCKey1_S5; }
            set { this.mPLCKey1_S5 = value; }
        }

        private PLCKeyType mPLCKey1_S6;
        public PLCKeyType PLCKey1_S6
        {
            get { return this.mPLCKey1_S6; }
            set { this.mPLCKey1_S6 = value; }
        }

        /// <summary>
        /// Group 2 mirrors group 1 name for name. GetPLCKeys(2) returns exactly these eleven
        /// values, because "PLCKey2_" is not the start of any group 1 name, nor of any name in
        /// groups 10, 11 or 12, which all begin with "PLCKey1".
        /// </summary>
        private PLCKeyType mPLCKey2_F1;
        /// <summary>
        /// Tagged 5010, one above group 1's 5009.
        /// </summary>
        [GroupSettings(5010)]
        public PLCKeyType PLCKey2_F1
        {
            get { return this.mPLCKey2_F1; }
            set { this.mPLCKey2_F1 = value; }
        }

        private PLCKeyType mPLCKey2_F2;
        public PLCKeyType PLCKey2_F2
        {
            get { return this.mPLCKey2_F2; }
            set { this.mPLCKey2_F2 = value; }
        }

        private PLCKeyType mPLCKey2_F3;
        public PLCKeyType PLCKey2_F3
        {
            get { return this.mPLCKey2_F3; }
            set { this.mPLCKey2_F3 = value; }
        }

        private PLCKeyType mPLCKey2_F4;
        public PLCKeyType PLCKey2_F4
        {
            get { return this.mPLCKey2_F4; }
            set { this.mPLCKey2_F4 = value; }
        }

        private PLCKeyType mPLCKey2_F5;
        public PLCKeyType PLCKey2_F5
        {
            get { return this.mPLCKey2_F5; }
            set { this.mPLCKey2_F5 = value; }
        }

        private PLCKeyType mPLCKey2_F6;
        public PLCKeyType PLCKey2_F6
        {
            get { return this.mPLCKey2_F6; }
            set { this.mPLCKey2_F6 = value; }
        }

        private PLCKeyType mPLCKey2_F7;
        public PLCKeyType PLCKey2_F7
        {
            get { return this.mPLCKey2_F7; }
            set { this.mPLCKey2_F7 = value; }
        }

        /// <summary>
        /// Group 2's S series has the same S3 to S6 span as group 1's. In the order Equals checks
        /// keys, these are key positions 19 to 22 of 128.
        /// </summary>
        private PLCKeyType mPLCKey2_S3;
        public PLCKeyType PLCKey2_S3
        {
            get { return this.mPLCKey2_S3; }
            set { this.mPLCKey2_S3 = value; }
        }

        private PLCKeyType mPLCKey2_S4;
        public PLCKeyType PLCKey2_S4
        {
            get { return this.mPLCKey2_S4; }
            set { this.mPLCKey2_S4 = value; }
        }

        private PLCKeyType mPLCKey2_S5;
        public PLCKeyType PLCKey2_S5
        {
            get { return this.mPLCKey2_S5; }
            set { this.mPLCKey2_S5 = value; }
        }

        private PLCKeyType mPLCKey2_S6;
        public PLCKeyType PLCKey2_S6
        {
            get { return this.mPLCKey2_S6; }
            set { this.mPLCKey2_S6 = value; }
        }

        /// <summary>
        /// Group 3 holds key positions 23 to 33 in Equals. Groups are checked in ascending order,
        /// so a mismatch here ends the comparison before any property of groups 4 to 12 is read.
        /// </summary>
        private PLCKeyType mPLCKey3_F1;
        /// <summary>
        /// Tagged 5011.
        /// </summary>
        [GroupSettings(5011)]
        public PLCKeyType PLCKey3_F1
        {
            get { return this.mPLCKey3_F1; }
            set { this.mPLCKey3_F1 = value; }
        }

        private PLCKeyType mPLCKey3_F2;
        public PLCKeyType PLCKey3_F2
        {
            get { return this.mPLCKey3_F2; }
            set { this.mPLCKey3_F2 = value; }
        }

        private PLCKeyType mPLCKey3_F3;
        public PLCKeyType PLCKey3_F3
        {
            get { return this.mPLCKey3_F3; }
            set { this.mPLCKey3_F3 = value; }
        }

        private PLCKeyType mPLCKey3_F4;
        public PLCKeyType PLCKey3_F4
        {
            get { return this.mPLCKey3_F4; }
            set { this.mPLCKey3_F4 = value; }
        }

        private PLCKeyType mPLCKey3_F5;
        public PLCKeyType PLCKey3_F5
        {
            get { return this.mPLCKey3_F5; }
            set { this.mPLCKey3_F5 = value; }
        }

        private PLCKeyType mPLCKey3_F6;
        public PLCKeyType PLCKey3_F6
        {
            get { return this.mPLCKey3_F6; }
            set { this.mPLCKey3_F6 = value; }
        }

        private PLCKeyType mPLCKey3_F7;
        public PLCKeyType PLCKey3_F7
        {
            get { return this.mPLCKey3_F7; }
            set { this.mPLCKey3_F7 = value; }
        }

        private PLCKeyType mPLCKey3_S3;
        public PLCKeyType PLCKey3_S3
        {
            get { return this.mPLCKey3_S3; }
            set { this.mPLCKey3_S3 = value; }
        }

        private PLCKeyType mPLCKey3_S4;
        public PLCKeyType PLCKey3_S4
        {
            get { return this.mPLCKey3_S4; }
            set { this.mPLCKey3_S4 = value; }
        }

        private PLCKeyType mPLCKey3_S5;
        public PLCKeyType PLCKey3_S5
        {
            get { return this.mPLCKey3_S5; }
            set { this.mPLCKey3_S5 = value; }
        }

        private PLCKeyType mPLCKey3_S6;
        public PLCKeyType PLCKey3_S6
        {
            get { return this.mPLCKey3_S6; }
            set { this.mPLCKey3_S6 = value; }
        }

        /// <summary>
        /// Group 4, tagged 5012 on its F1. Renaming one of its properties would drop it from
        /// GetPLCKeys(4), which matches names at run time. Equals names every property directly, so
        /// the rename would also stop Equals from compiling until its terms were changed to match.
        /// </summary>
        private PLCKeyType mPLCKey4_F1;
        [GroupSettings(5012)]
        public PLCKeyType PLCKey4_F1
        {
            get { return this.mPLCKey4_F1; }
            set { this.mPLCKey4_F1 = value; }
        }

        private PLCKeyType mPLCKey4_F2;
        public PLCKeyType PLCKey4_F2
        {
            get { return this.mPLCKey4_F2; }
            set { this.mPLCKey4_F2 = value; }
        }

        private PLCKeyType mPLCKey4_F3;
        public PLCKeyType PLCKey4_F3
        {
            get { return this.mPLCKey4_F3; }
            set { this.mPLCKey4_F3 = value; }
        }

        private PLCKeyType mPLCKey4_F4;
        public PLCKeyType PLCKey4_F4
        {
            get { return this.mPLCKey4_F4; }
            set { this.mPLCKey4_F4 = value; }
        }

        private PLCKeyType mPLCKey4_F5;
        public PLCKeyType PLCKey4_F5
        {
            get { return this.mPLCKey4_F5; }
            set { this.mPLCKey4_F5 = value; }
        }

        private PLCKeyType mPLCKey4_F6;
        public PLCKeyType PLCKey4_F6
        {
            get { return this.mPLCKey4_F6; }
            set { this.mPLCKey4_F6 = value; }
        }

        private PLCKeyType mPLCKey4_F7;
        public PLCKeyType PLCKey4_F7
        {
            get { return this.mPLCKey4_F7; }
            set { this.mPLCKey4_F7 = value; }
        }

        private PLCKeyType mPLCKey4_S3;
        public PLCKeyType PLCKey4_S3
        {
            get { return this.mPLCKey4_S3; }
            set { this.mPLCKey4_S3 = value; }
        }

        private PLCKeyType mPLCKey4_S4;
        public PLCKeyType PLCKey4_S4
        {
            get { return this.mPLCKey4_S4; }
            set { this.mPLCKey4_S4 = value; }
        }

        private PLCKeyType mPLCKey4_S5;
        public PLCKeyType PLCKey4_S5
        {
            get { return this.mPLCKey4_S5; }
            set { this.mPLCKey4_S5 = value; }
        }

        private PLCKeyType mPLCKey4_S6;
        public PLCKeyType PLCKey4_S6
        {
            get { return this.mPLCKey4_S6; }
            set { this.mPLCKey4_S6 = value; }
        }

        /// <summary>
        /// Group 5, tagged 5013, holds key positions 45 to 55 in the Equals order, since four
        /// groups of eleven come before it.
        /// </summary>
        private PLCKeyType mPLCKey5_F1;
        [GroupSettings(5013)]
        public PLCKeyType PLCKey5_F1
        {
            get { return this.mPLCKey5_F1; }
            set { this.mPLCKey5_F1 = value; }
        }

        private PLCKeyType mPLCKey5_F2;
        public PLCKeyType PLCKey5_F2
        {
            get { return this.mPLCKey5_F2; }
            set { this.mPLCKey5_F2 = value; }
        }

        private PLCKeyType mPLCKey5_F3;
        public PLCKeyType PLCKey5_F3
        {
            get { return this.mPLCKey5_F3; }
            set { this.mPLCKey5_F3 = value; }
        }

        private PLCKeyType mPLCKey5_F4;
        public PLCKeyType PLCKey5_F4
        {
            get { return this.mPLCKey5_F4; }
            set { this.mPLCKey5_F4 = value; }
        }

        private PLCKeyType mPLCKey5_F5;
        public PLCKeyType PLCKey5_F5
        {
            get { return this.mPLCKey5_F5; }
            set { this.mPLCKey5_F5 = value; }
        }

        private PLCKeyType mPLCKey5_F6;
        public PLCKeyType PLCKey5_F6
        {
            get { return this.mPLCKey5_F6; }
            set { this.mPLCKey5_F6 = value; }
        }

        private PLCKeyType mPLCKey5_F7;
        public PLCKeyType PLCKey5_F7
        {
            get { return this.mPLCKey5_F7; }
            set { this.mPLCKey5_F7 = value; }
        }

        private PLCKeyType mPLCKey5_S3;
        public PLCKeyType PLCKey5_S3
        {
            get { return this.mPLCKey5_S3; }
            set { this.mPLCKey5_S3 = value; }
        }

        private PLCKeyType mPLCKey5_S4;
        public PLCKeyType PLCKey5_S4
        {
            get { return this.mPLCKey5_S4; }
            set { this.mPLCKey5_S4 = value; }
        }

        private PLCKeyType mPLCKey5_S5;
        public PLCKeyType PLCKey5_S5
        {
            get { return this.mPLCKey5_S5; }
            set { this.mPLCKey5_S5 = value; }
        }

        private PLCKeyType mPLCKey5_S6;
        public PLCKeyType PLCKey5_S6
        {
            get { return this.mPLCKey5_S6; }
            set { this.mPLCKey5_S6 = value; }
        }

        /// <summary>
        /// Group 6, tagged 5014. For Equals, a key here counts as the same on both objects when its
        /// Type, Function and Text2 all match. No other member of PLCKeyType is looked at.
        /// </summary>
        private PLCKeyType mPLCKey6_F1;
        [GroupSettings(5014)]
        public PLCKeyType PLCKey6_F1
        {
            get { return this.mPLCKey6_F1; }
            set { this.mPLCKey6_F1 = value; }
        }

        private PLCKeyType mPLCKey6_F2;
        public PLCKeyType PLCKey6_F2
        {
            get { return this.mPLCKey6_F2; }
            set { this.mPLCKey6_F2 = value; }
        }

        private PLCKeyType mPLCKey6_F3;
        public PLCKeyType PLCKey6_F3
        {
            get { return this.mPLCKey6_F3; }
            set { this.mPLCKey6_F3 = value; }
        }

        private PLCKeyType mPLCKey6_F4;
        public PLCKeyType PLCKey6_F4
        {
            get { return this.mPLCKey6_F4; }
            set { this.mPLCKey6_F4 = value; }
        }

        private PLCKeyType mPLCKey6_F5;
        public PLCKeyType PLCKey6_F5
        {
            get { return this.mPLCKey6_F5; }
            set { this.mPLCKey6_F5 = value; }
        }

        private PLCKeyType mPLCKey6_F6;
        public PLCKeyType PLCKey6_F6
        {
            get { return this.mPLCKey6_F6; }
            set { this.mPLCKey6_F6 = value; }
        }

        private PLCKeyType mPLCKey6_F7;
        public PLCKeyType PLCKey6_F7
        {
            get { return this.mPLCKey6_F7; }
            set { this.mPLCKey6_F7 = value; }
        }

        private PLCKeyType mPLCKey6_S3;
        public PLCKeyType PLCKey6_S3
        {
            get { return this.mPLCKey6_S3; }
            set { this.mPLCKey6_S3 = value; }
        }

        private PLCKeyType mPLCKey6_S4;
        public PLCKeyType PLCKey6_S4
        {
            get { return this.mPLCKey6_S4; }
            set { this.mPLCKey6_S4 = value; }
        }

        private PLCKeyType mPLCKey6_S5;
        public PLCKeyType PLCKey6_S5
        {
            get { return this.mPLCKey6_S5; }
            set { this.mPLCKey6_S5 = value; }
        }

        private PLCKeyType mPLCKey6_S6;
        public PLCKeyType PLCKey6_S6
        {
            get { return this.mPLCKey6_S6; }
            set { this.mPLCKey6_S6 = value; }
        }

        /// <summary>
        /// Group 7, tagged 5015. GetPLCKeys(7) builds the prefix "PLCKey7_" and returns these
        /// eleven values in a new list.
        /// </summary>
        private PLCKeyType mPLCKey7_F1;
        [GroupSettings(5015)]
        public PLCKeyType PLCKey7_F1
        {
            get { return this.mPLCKey7_F1; }
            set { this.mPLCKey7_F1 = value; }
        }

        private PLCKeyType mPLCKey7_F2;
        public PLCKeyType PLCKey7_F2
        {
            get { return this.mPLCKey7_F2; }
            set { this.mPLCKey7_F2 = value; }
        }

        private PLCKeyType mPLCKey7_F3;
        public PLCKeyType PLCKey7_F3
        {
            get { return this.mPLCKey7_F3; }
            set { this.mPLCKey7_F3 = value; }
        }

        private PLCKeyType mPLCKey7_F4;
        public PLCKeyType PLCKey7_F4
        {
            get { return this.mPLCKey7_F4; }
            set { this.mPLCKey7_F4 = value; }
        }

        private PLCKeyType mPLCKey7_F5;
        public PLCKeyType PLCKey7_F5
        {
            get { return this.mPLCKey7_F5; }
            set { this.mPLCKey7_F5 = value; }
        }

        private PLCKeyType mPLCKey7_F6;
        public PLCKeyType PLCKey7_F6
        {
            get { return this.mPLCKey7_F6; }
            set { this.mPLCKey7_F6 = value; }
        }

        private PLCKeyType mPLCKey7_F7;
        public PLCKeyType PLCKey7_F7
        {
            get { return this.mPLCKey7_F7; }
            set { this.mPLCKey7_F7 = value; }
        }

        private PLCKeyType mPLCKey7_S3;
        public PLCKeyType PLCKey7_S3
        {
            get { return this.mPLCKey7_S3; }
            set { this.mPLCKey7_S3 = value; }
        }

        private PLCKeyType mPLCKey7_S4;
        public PLCKeyType PLCKey7_S4
        {
            get { return this.mPLCKey7_S4; }
            set { this.mPLCKey7_S4 = value; }
        }

        private PLCKeyType mPLCKey7_S5;
        public PLCKeyType PLCKey7_S5
        {
            get { return this.mPLCKey7_S5; }
            set { this.mPLCKey7_S5 = value; }
        }

        private PLCKeyType mPLCKey7_S6;
        public PLCKeyType PLCKey7_S6
        {
            get { return this.mPLCKey7_S6; }
            set { this.mPLCKey7_S6 = value; }
        }

        /// <summary>
        /// Group 8, tagged 5016. It follows the same eleven-property layout as groups 1 to 7.
        /// </summary>
        private PLCKeyType mPLCKey8_F1;
        [GroupSettings(5016)]
        public PLCKeyType PLCKey8_F1
        {
            get { return this.mPLCKey8_F1; }
            set { this.mPLCKey8_F1 = value; }
        }

        private PLCKeyType mPLCKey8_F2;
        public PLCKeyType PLCKey8_F2
        {
            get { return this.mPLCKey8_F2; }
            set { this.mPLCKey8_F2 = value; }
        }

        private PLCKeyType mPLCKey8_F3;
        public PLCKeyType PLCKey8_F3
        {
            get { return this.mPLCKey8_F3; }
            set { this.mPLCKey8_F3 = value; }
        }

        private PLCKeyType mPLCKey8_F4;
        public PLCKeyType PLCKey8_F4
        {
            get { return this.mPLCKey8_F4; }
            set { this.mPLCKey8_F4 = value; }
        }

        private PLCKeyType mPLCKey8_F5;
        public PLCKeyType PLCKey8_F5
        {
            get { return this.mPLCKey8_F5; }
            set { this.mPLCKey8_F5 = value; }
        }

        private PLCKeyType mPLCKey8_F6;
        public PLCKeyType PLCKey8_F6
        {
            get { return this.mPLCKey8_F6; }
            set { this.mPLCKey8_F6 = value; }
        }

        private PLCKeyType mPLCKey8_F7;
        public PLCKeyType PLCKey8_F7
        {
            get { return this.mPLCKey8_F7; }
            set { this.mPLCKey8_F7 = value; }
        }

        private PLCKeyType mPLCKey8_S3;
        public PLCKeyType PLCKey8_S3
        {
            get { return this.mPLCKey8_S3; }
            set { this.mPLCKey8_S3 = value; }
        }

        private PLCKeyType mPLCKey8_S4;
        public PLCKeyType PLCKey8_S4
        {
            get { return this.mPLCKey8_S4; }
            set { this.mPLCKey8_S4 = value; }
        }

        private PLCKeyType mPLCKey8_S5;
        public PLCKeyType PLCKey8_S5
        {
            get { return this.mPLCKey8_S5; }
            set { this.mPLCKey8_S5 = value; }
        }

        private PLCKeyType mPLCKey8_S6;
        public PLCKeyType PLCKey8_S6
        {
            get { return this.mPLCKey8_S6; }
            set { this.mPLCKey8_S6 = value; }
        }

        /// <summary>
        /// Group 9, tagged 5017, is the last single-digit group. Its prefix "PLCKey9_" cannot
        /// collide with any other group's names.
        /// </summary>
        private PLCKeyType mPLCKey9_F1;
        [GroupSettings(5017)]
        public PLCKeyType PLCKey9_F1
        {
            get { return this.mPLCKey9_F1; }
            set { this.mPLCKey9_F1 = value; }
        }

        private PLCKeyType mPLCKey9_F2;
        public PLCKeyType PLCKey9_F2
        {
            get { return this.mPLCKey9_F2; }
            set { this.mPLCKey9_F2 = value; }
        }

        private PLCKeyType mPLCKey9_F3;
        public PLCKeyType PLCKey9_F3
        {
            get { return this.mPLCKey9_F3; }
            set { this.mPLCKey9_F3 = value; }
        }

        private PLCKeyType mPLCKey9_F4;
        public PLCKeyType PLCKey9_F4
        {
            get { return this.mPLCKey9_F4; }
            set { this.mPLCKey9_F4 = value; }
        }

        private PLCKeyType mPLCKey9_F5;
        public PLCKeyType PLCKey9_F5
        {
            get { return this.mPLCKey9_F5; }
            set { this.mPLCKey9_F5 = value; }
        }

        private PLCKeyType mPLCKey9_F6;
        public PLCKeyType PLCKey9_F6
        {
            get { return this.mPLCKey9_F6; }
            set { this.mPLCKey9_F6 = value; }
        }

        private PLCKeyType mPLCKey9_F7;
        public PLCKeyType PLCKey9_F7
        {
            get { return this.mPLCKey9_F7; }
            set { this.mPLCKey9_F7 = value; }
        }

        private PLCKeyType mPLCKey9_S3;
        public PLCKeyType PLCKey9_S3
        {
            get { return this.mPLCKey9_S3; }
            set { this.mPLCKey9_S3 = value; }
        }

        private PLCKeyType mPLCKey9_S4;
        public PLCKeyType PLCKey9_S4
        {
            get { return this.mPLCKey9_S4; }
            set { this.mPLCKey9_S4 = value; }
        }

        private PLCKeyType mPLCKey9_S5;
        public PLCKeyType PLCKey9_S5
        {
            get { return this.mPLCKey9_S5; }
            set { this.mPLCKey9_S5 = value; }
        }

        private PLCKeyType mPLCKey9_S6;
        public PLCKeyType PLCKey9_S6
        {
            get { return this.mPLCKey9_S6; }
            set { this.mPLCKey9_S6 = value; }
        }

        /// <summary>
        /// Group 10 is the first two-digit group. The underscore in the GetPLCKeys filter keeps it
        /// out of GetPLCKeys(1). Without the underscore, "PLCKey1" would also match groups 10, 11
        /// and 12, giving 11 + 11 + 11 + 7 = 40 items instead of 11.
        /// </summary>
        private PLCKeyType mPLCKey10_F1;
        /// <summary>
        /// Tagged 5018.
        /// </summary>
        [GroupSettings(5018)]
        public PLCKeyType PLCKey10_F1
        {
            get { return this.mPLCKey10_F1; }
            set { this.mPLCKey10_F1 = value; }
        }

        private PLCKeyType mPLCKey10_F2;
        public PLCKeyType PLCKey10_F2
        {
            get { return this.mPLCKey10_F2; }
            set { this.mPLCKey10_F2 = value; }
        }

        private PLCKeyType mPLCKey10_F3;
        public PLCKeyType PLCKey10_F3
        {
            get { return this.mPLCKey10_F3; }
            set { this.mPLCKey10_F3 = value; }
        }

        private PLCKeyType mPLCKey10_F4;
        public PLCKeyType PLCKey10_F4
        {
            get { return this.mPLCKey10_F4; }
            set { this.mPLCKey10_F4 = value; }
        }

        private PLCKeyType mPLCKey10_F5;
        public PLCKeyType PLCKey10_F5
        {
            get { return this.mPLCKey10_F5; }
            set { this.mPLCKey10_F5 = value; }
        }

        private PLCKeyType mPLCKey10_F6;
        public PLCKeyType PLCKey10_F6
        {
            get { return this.mPLCKey10_F6; }
            set { this.mPLCKey10_F6 = value; }
        }

        private PLCKeyType mPLCKey10_F7;
        public PLCKeyType PLCKey10_F7
        {
            get { return this.mPLCKey10_F7; }
            set { this.mPLCKey10_F7 = value; }
        }

        private PLCKeyType mPLCKey10_S3;
        public PLCKeyType PLCKey10_S3
        {
            get { return this.mPLCKey10_S3; }
            set { this.mPLCKey10_S3 = value; }
        }

        private PLCKeyType mPLCKey10_S4;
        public PLCKeyType PLCKey10_S4
        {
            get { return this.mPLCKey10_S4; }
            set { this.mPLCKey10_S4 = value; }
        }

        private PLCKeyType mPLCKey10_S5;
        public PLCKeyType PLCKey10_S5
        {
            get { return this.mPLCKey10_S5; }
            set { this.mPLCKey10_S5 = value; }
        }

        private PLCKeyType mPLCKey10_S6;
        public PLCKeyType PLCKey10_S6
        {
            get { return this.mPLCKey10_S6; }
            set { this.mPLCKey10_S6 = value; }
        }

        /// <summary>
        /// Group 11, tagged 5019, still has the full F1 to F7 and S3 to S6 set. Its prefix
        /// "PLCKey11_" is distinct from "PLCKey1_" only because of the trailing underscore.
        /// </summary>
        private PLCKeyType mPLCKey11_F1;
        [GroupSettings(5019)]
        public PLCKeyType PLCKey11_F1
        {
            get { return this.mPLCKey11_F1; }
            set { this.mPLCKey11_F1 = value; }
        }

        private PLCKeyType mPLCKey11_F2;
        public PLCKeyType PLCKey11_F2
        {
            get { return this.mPLCKey11_F2; }
            set { this.mPLCKey11_F2 = value; }
        }

        private PLCKeyType mPLCKey11_F3;
        public PLCKeyType PLCKey11_F3
        {
            get { return this.mPLCKey11_F3; }
            set { this.mPLCKey11_F3 = value; }
        }

        private PLCKeyType mPLCKey11_F4;
        public PLCKeyType PLCKey11_F4
        {
            get { return this.mPLCKey11_F4; }
            set { this.mPLCKey11_F4 = value; }
        }

        private PLCKeyType mPLCKey11_F5;
        public PLCKeyType PLCKey11_F5
        {
            get { return this.mPLCKey11_F5; }
            set { this.mPLCKey11_F5 = value; }
        }

        private PLCKeyType mPLCKey11_F6;
        public PLCKeyType PLCKey11_F6
        {
            get { return this.mPLCKey11_F6; }
            set { this.mPLCKey11_F6 = value; }
        }

        private PLCKeyType mPLCKey11_F7;
        public PLCKeyType PLCKey11_F7
        {
            get { return this.mPLCKey11_F7; }
            set { this.mPLCKey11_F7 = value; }
        }

        private PLCKeyType mPLCKey11_S3;
        public PLCKeyType PLCKey11_S3
        {
            get { return this.mPLCKey11_S3; }
            set { this.mPLCKey11_S3 = value; }
        }

        private PLCKeyType mPLCKey11_S4;
        public PLCKeyType PLCKey11_S4
        {
            get { return this.mPLCKey11_S4; }
            set { this.mPLCKey11_S4 = value; }
        }

        private PLCKeyType mPLCKey11_S5;
        public PLCKeyType PLCKey11_S5
        {
            get { return this.mPLCKey11_S5; }
            set { this.mPLCKey11_S5 = value; }
        }

        private PLCKeyType mPLCKey11_S6;
        public PLCKeyType PLCKey11_S6
        {
            get { return this.mPLCKey11_S6; }
            set { this.mPLCKey11_S6 = value; }
        }

        /// <summary>
        /// Group 12, tagged 5020, is the last and shorter group, with F1 to F7 only. GetPLCKeys(12)
        /// therefore yields seven items, and Equals ends with this group's F7.
        /// </summary>
        private PLCKeyType mPLCKey12_F1;
        [GroupSettings(5020)]
        public PLCKeyType PLCKey12_F1
        {
            get { return this.mPLCKey12_F1; }
            set { this.mPLCKey12_F1 = value; }
        }

        private PLCKeyType mPLCKey12_F2;
        public PLCKeyType PLCKey12_F2
        {
            get { return this.mPLCKey12_F2; }
            set { this.mPLCKey12_F2 = value; }
        }

        private PLCKeyType mPLCKey12_F3;
        public PLCKeyType PLCKey12_F3
        {
            get { return this.mPLCKey12_F3; }
            set { this.mPLCKey12_F3 = value; }
        }

        private PLCKeyType mPLCKey12_F4;
        public PLCKeyType PLCKey12_F4
        {
            get { return this.mPLCKey12_F4; }
            set { this.mPLCKey12_F4 = value; }
        }

        private PLCKeyType mPLCKey12_F5;
        public PLCKeyType PLCKey12_F5
        {
            get { return this.mPLCKey12_F5; }
            set { this.mPLCKey12_F5 = value; }
        }

        private PLCKeyType mPLCKey12_F6;
        public PLCKeyType PLCKey12_F6
        {
            get { return this.mPLCKey12_F6; }
            set { this.mPLCKey12_F6 = value; }
        }

        /// <summary>
        /// The final key property. Its three members form the last terms of the chain in Equals.
        /// </summary>
        private PLCKeyType mPLCKey12_F7;
        public PLCKeyType PLCKey12_F7
        {
            get { return this.mPLCKey12_F7; }
            set { this.mPLCKey12_F7 = value; }
        }

        #endregion

        #region Application Specific Code

        #region Load Settings Functions

        /// <summary>
        /// Compares two instances key by key over all 128 properties, reading Type, Function and
        /// Text2 of each through the public getters. Name plays no part. The chain of &amp;&amp;
        /// stops at the first difference, so the work done grows with how far the two objects
        /// agree. Nothing here enumerates properties, so a new key property takes part only once
        /// its three terms are written into the condition.
        /// </summary>
        public override bool Equals(object obj)
        {

            // The as cast gives null both for a null argument and for an object that is not a
            // PLCKeys, so one check covers both cases. An instance of a class derived from PLCKeys
            // passes the cast and is compared on these 128 properties only.
            PLCKeys w = obj as PLCKeys;
            // Returns false for a null or unrelated argument instead of throwing.
            if (w == null)
            {
                return false;
            }
            // Each key adds three terms, so the chain has 384 comparisons. For example, if two
            // objects differ only in PLCKey3_S4.Function, every term for groups 1 and 2 and for
            // 3_F1 through 3_S3 holds. The Type term of 3_S4 also holds, then its Function term
            // fails, and nothing after it is evaluated.
            if (w.PLCKey1_F1.Type == this.PLCKey1_F1.Type && w.PLCKey1_F1.Function == this.PLCKey1_F1.Function && w.PLCKey1_F1.Text2 == this.PLCKey1_F1.Text2 &&
                w.PLCKey1_F2.Type == this.PLCKey1_F2.Type && w.PLCKey1_F2.Function == this.PLCKey1_F2.Function && w.PLCKey1_F2.Text2 == this.PLCKey1_F2.Text2 &&
                w.PLCKey1_F3.Type == this.PLCKey1_F3.Type && w.PLCKey1_F3.Function == this.PLCKey1_F3.Function && w.PLCKey1_F3.Text2 == this.PLCKey1_F3.Text2 &&
                w.PLCKey1_F4.Type == this.PLCKey1_F4.Type && w.PLCKey1_F4.Function == this.PLCKey1_F4.Function && w.PLCKey1_F4.Text2 == this.PLCKey1_F4.Text2 &&
                w.PLCKey1_F5.Type == this.PLCKey1_F5.Type && w.PLCKey1_F5.Function == this.PLCKey1_F5.Function && w.PLCKey1_F5.Text2 == this.PLCKey1_F5.Text2 &&
                w.PLCKey1_F6.Type == this.PLCKey1_F6.Type && w.PLCKey1_F6.Function == this.PLCKey1_F6.Function && w.PLCKey1_F6.Text2 == this.PLCKey1_F6.Text2 &&
                w.PLCKey1_F7.Type == this.PLCKey1_F7.Type && w.PLCKey1_F7.Function == this.PLCKey1_F7.Function && w.PLCKey1_F7.Text2 == this.PLCKey1_F7.Text2 &&
                w.PLCKey1_S3.Type == this.PLCKey1_S3.Type && w.PLCKey1_S3.Function == this.PLCKey1_S3.Function && w.PLCKey1_S3.Text2 == this.PLCKey1_S3.Text2 &&
                w.PLCKey1_S4.Type == this.PLCKey1_S4.Type && w.PLCKey1_S4.Function == this.PLCKey1_S4.Function && w.PLCKey1_S4.Text2 == this.PLCKey1_S4.Text2 &&
                w.PLCKey1_S5.Type == this.PLCKey1_S5.Type && w.PLCKey1_S5.Function == this.PLCKey1_S5.Function && w.PLCKey1_S5.Text2 == this.PLCKey1_S5.Text2 &&
                w.PLCKey1_S6.Type == this.PLCKey1_S6.Type && w.PLCKey1_S6.Function == this.PLCKey1_S6.Function && w.PLCKey1_S6.Text2 == this.PLCKey1_S6.Text2 &&
                w.PLCKey2_F1.Type == this.PLCKey2_F1.Type && w.PLCKey2_F1.Function == this.PLCKey2_F1.Function && w.PLCKey2_F1.Text2 == this.PLCKey2_F1.Text2 &&
                w.PLCKey2_F2.Type == this.PLCKey2_F2.Type && w.PLCKey2_F2.Function == this.PLCKey2_F2.Function && w.PLCKey2_F2.Text2 == this.PLCKey2_F2.Text2 &&
                w.PLCKey2_F3.Type == this.PLCKey2_F3.Type && w.PLCKey2_F3.Function == this.PLCKey2_F3.Function && w.PLCKey2_F3.Text2 == this.PLCKey2_F3.Text2 &&
                w.PLCKey2_F4.Type == this.PLCKey2_F4.Type && w.PLCKey2_F4.Function == this.PLCKey2_F4.Function && w.PLCKey2_F4.Text2 == this.PLCKey2_F4.Text2 &&
                w.PLCKey2_F5.Type == this.PLCKey2_F5.Type && w.PLCKey2_F5.Function == this.PLCKey2_F5.Function && w.PLCKey2_F5.Text2 == this.PLCKey2_F5.Text2 &&
                w.PLCKey2_F6.Type == this.PLCKey2_F6.Type && w.PLCKey2_F6.Function == this.PLCKey2_F6.Function && w.PLCKey2_F6.Text2 == this.PLCKey2_F6.Text2 &&
                w.PLCKey2_F7.Type == this.PLCKey2_F7.Type && w.PLCKey2_F7.Function == this.PLCKey2_F7.Function && w.PLCKey2_F7.Text2 == this.PLCKey2_F7.Text2 &&
                w.PLCKey2_S3.Type == this.PLCKey2_S3.Type && w.PLCKey2_S3.Function == this.PLCKey2_S3.Function && w.PLCKey2_S3.Text2 == this.PLCKey2_S3.Text2 &&
                w.PLCKey2_S4.Type == this.PLCKey2_S4.Type && w.PLCKey2_S4.Function == this.PLCKey2_S4.Function && w.PLCKey2_S4.Text2 == this.PLCKey2_S4.Text2 &&
                w.PLCKey2_S5.Type == this.PLCKey2_S5.Type && w.PLCKey2_S5.Function == this.PLCKey2_S5.Function && w.PLCKey2_S5.Text2 == this.PLCKey2_S5.Text2 &&
                w.PLCKey2_S6.Type == this.PLCKey2_S6.Type && w.PLCKey2_S6.Function == this.PLCKey2_S6.Function && w.PLCKey2_S6.Text2 == this.PLCKey2_S6.Text2 &&
                w.PLCKey3_F1.Type == this.PLCKey3_F1.Type && w.PLCKey3_F1.Function == this.PLCKey3_F1.Function && w.PLCKey3_F1.Text2 == this.PLCKey3_F1.Text2 &&
                w.PLCKey3_F2.Type == this.PLCKey3_F2.Type && w.PLCKey3_F2.Function == this.PLCKey3_F2.Function && w.PLCKey3_F2.Text2 == this.PLCKey3_F2.Text2 &&
                w.PLCKey3_F3.Type == this.PLCKey3_F3.Type && w.PLCKey3_F3.Function == this.PLCKey3_F3.Function && w.PLCKey3_F3.Text2 == this.PLCKey3_F3.Text2 &&
                w.PLCKey3_F4.Type == this.PLCKey3_F4.Type && w.PLCKey3_F4.Function == this.PLCKey3_F4.Function && w.PLCKey3_F4.Text2 == this.PLCKey3_F4.Text2 &&
                w.PLCKey3_F5.Type == this.PLCKey3_F5.Type && w.PLCKey3_F5.Function == this.PLCKey3_F5.Function && w.PLCKey3_F5.Text2 == this.PLCKey3_F5.Text2 &&
                w.PLCKey3_F6.Type == this.PLCKey3_F6.Type && w.PLCKey3_F6.Function == this.PLCKey3_F6.Function && w.PLCKey3_F6.Text2 == this.PLCKey3_F6.Text2 &&
                w.PLCKey3_F7.Type == this.PLCKey3_F7.Type && w.PLCKey3_F7.Function == this.PLCKey3_F7.Function && w.PLCKey3_F7.Text2 == this.PLCKey3_F7.Text2 &&
                w.PLCKey3_S3.Type == this.PLCKey3_S3.Type && w.PLCKey3_S3.Function == this.PLCKey3_S3.Function && w.PLCKey3_S3.Text2 == this.PLCKey3_S3.Text2 &&
                w.PLCKey3_S4.Type == this.PLCKey3_S4.Type && w.PLCKey3_S4.Function == this.PLCKey3_S4.Function && w.PLCKey3_S4.Text2 == this.PLCKey3_S4.Text2 &&
                w.PLCKey3_S5.Type == this.PLCKey3_S5.Type && w.PLCKey3_S5.Function == this.PLCKey3_S5.Function && w.PLCKey3_S5.Text2 == this.PLCKey3_S5.Text2 &&
                w.PLCKey3_S6.Type == this.PLCKey3_S6.Type && w.PLCKey3_S6.Function == this.PLCKey3_S6.Function && w.PLCKey3_S6.Text2 == this.PLCKey3_S6.Text2 &&
                w.PLCKey4_F1.Type == this.PLCKey4_F1.Type && w.PLCKey4_F1.Function == this.PLCKey4_F1.Function && w.PLCKey4_F1.Text2 == this.PLCKey4_F1.Text2 &&
                w.PLCKey4_F2.Type == this.PLCKey4_F2.Type && w.PLCKey4_F2.Function == this.PLCKey4_F2.Function && w.PLCKey4_F2.Text2 == this.PLCKey4_F2.Text2 &&
                w.PLCKey4_F3.Type == this.PLCKey4_F3.Type && w.PLCKey4_F3.Function == this.PLCKey4_F3.Function && w.PLCKey4_F3.Text2 == this.PLCKey4_F3.Text2 &&
                w.PLCKey4_F4.Type == this.PLCKey4_F4.Type && w.PLCKey4_F4.Function == this.PLCKey4_F4.Function && w.PLCKey4_F4.Text2 == this.PLCKey4_F4.Text2 &&
                w.PLCKey4_F5.Type == this.PLCKey4_F5.Type && w.PLCKey4_F5.Function == this.PLCKey4_F5.Function && w.PLCKey4_F5.Text2 == this.PLCKey4_F5.Text2 &&
                w.PLCKey4_F6.Type == this.PLCKey4_F6.Type && w.PLCKey4_F6.Function == this.PLCKey4_F6.Function && w.PLCKey4_F6.Text2 == this.PLCKey4_F6.Text2 &&
                w.PLCKey4_F7.Type == this.PLCKey4_F7.Type && w.PLCKey4_F7.Function == this.PLCKey4_F7.Function && w.PLCKey4_F7.Text2 == this.PLCKey4_F7.Text2 &&
                w.PLCKey4_S3.Type == this.PLCKey4_S3.Type && w.PLCKey4_S3.Function == this.PLCKey4_S3.Function && w.PLCKey4_S3.Text2 == this.PLCKey4_S3.Text2 &&
                w.PLCKey4_S4.Type == this.PLCKey4_S4.Type && w.PLCKey4_S4.Function == this.PLCKey4_S4.Function && w.PLCKey4_S4.Text2 == this.PLCKey4_S4.Text2 &&
                w.PLCKey4_S5.Type == this.PLCKey4_S5.Type && w.PLCKey4_S5.Function == this.PLCKey4_S5.Function && w.PLCKey4_S5.Text2 == this.PLCKey4_S5.Text2 &&
                w.PLCKey4_S6.Type == this.PLCKey4_S6.Type && w.PLCKey4_S6.Function == this.PLCKey4_S6.Function && w.PLCKey4_S6.Text2 == this.PLCKey4_S6.Text2 &&
                w.PLCKey5_F1.Type == this.PLCKey5_F1.Type && w.PLCKey5_F1.Function == this.PLCKey5_F1.Function && w.PLCKey5_F1.Text2 == this.PLCKey5_F1.Text2 &&
                w.PLCKey5_F2.Type == this.PLCKey5_F2.Type && w.PLCKey5_F2.Function == this.PLCKey5_F2.Function && w.PLCKey5_F2.Text2 == this.PLCKey5_F2.Text2 &&
                w.PLCKey5_F3.Type == this.PLCKey5_F3.Type && w.PLCKey5_F3.Function == this.PLCKey5_F3.Function && w.PLCKey5_F3.Text2 == this.PLCKey5_F3.Text2 &&
                w.PLCKey5_F4.Type == this.PLCKey5_F4.Type && w.PLCKey5_F4.Function == this.PLCKey5_F4.Function && w.PLCKey5_F4.Text2 == this.PLCKey5_F4.Text2 &&
                w.PLCKey5_F5.Type == this.PLCKey5_F5.Type && w.PLCKey5_F5.Function == this.PLCKey5_F5.Function && w.PLCKey5_F5.Text2 == this.PLCKey5_F5.Text2 &&
                w.PLCKey5_F6.Type == this.PLCKey5_F6.Type && w.PLCKey5_F6.Function == this.PLCKey5_F6.Function && w.PLCKey5_F6.Text2 == this.PLCKey5_F6.Text2 &&
                w.PLCKey5_F7.Type == this.PLCKey5_F7.Type && w.PLCKey5_F7.Function == this.PLCKey5_F7.Function && w.PLCKey5_F7.Text2 == this.PLCKey5_F7.Text2 &&
                w.PLCKey5_S3.Type == this.PLCKey5_S3.Type && w.PLCKey5_S3.Function == this.PLCKey5_S3.Function && w.PLCKey5_S3.Text2 == this.PLCKey5_S3.Text2 &&
                w.PLCKey5_S4.Type == this.PLCKey5_S4.Type && w.PLCKey5_S4.Function == this.PLCKey5_S4.Function && w.PLCKey5_S4.Text2 == this.PLCKey5_S4.Text2 &&
                w.PLCKey5_S5.Type == this.PLCKey5_S5.Type && w.PLCKey5_S5.Function == this.PLCKey5_S5.Function && w.PLCKey5_S5.Text2 == this.PLCKey5_S5.Text2 &&
                w.PLCKey5_S6.Type == this.PLCKey5_S6.Type && w.PLCKey5_S6.Function == this.PLCKey5_S6.Function && w.PLCKey5_S6.Text2 == this.PLCKey5_S6.Text2 &&
                w.PLCKey6_F1.Type == this.PLCKey6_F1.Type && w.PLCKey6_F1.Function == this.PLCKey6_F1.Function && w.PLCKey6_F1.Text2 == this.PLCKey6_F1.Text2 &&
                w.PLCKey6_F2.Type == this.PLCKey6_F2.Type && w.PLCKey6_F2.Function == this.PLCKey6_F2.Function && w.PLCKey6_F2.Text2 == this.PLCKey6_F2.Text2 &&
                w.PLCKey6_F3.Type == this.PLCKey6_F3.Type && w.PLCKey6_F3.Function == this.PLCKey6_F3.Function && w.PLCKey6_F3.Text2 == this.PLCKey6_F3.Text2 &&
                w.PLCKey6_F4.Type == this.PLCKey6_F4.Type && w.PLCKey6_F4.Function == this.PLCKey6_F4.Function && w.PLCKey6_F4.Text2 == this.PLCKey6_F4.Text2 &&
                w.PLCKey6_F5.Type == this.PLCKey6_F5.Type && w.PLCKey6_F5.Function == this.PLCKey6_F5.Function && w.PLCKey6_F5.Text2 == this.PLCKey6_F5.Text2 &&
                w.PLCKey6_F6.Type == this.PLCKey6_F6.Type && w.PLCKey6_F6.Function == this.PLCKey6_F6.Function && w.PLCKey6_F6.Text2 == this.PLCKey6_F6.Text2 &&
                w.PLCKey6_F7.Type == this.PLCKey6_F7.Type && w.PLCKey6_F7.Function == this.PLCKey6_F7.Function && w.PLCKey6_F7.Text2 == this.PLCKey6_F7.Text2 &&
                w.PLCKey6_S3.Type == this.PLCKey6_S3.Type && w.PLCKey6_S3.Function == this.PLCKey6_S3.Function && w.PLCKey6_S3.Text2 == this.PLCKey6_S3.Text2 &&
                w.PLCKey6_S4.Type == this.PLCKey6_S4.Type && w.PLCKey6_S4.Function == this.PLCKey6_S4.Function && w.PLCKey6_S4.Text2 == this.PLCKey6_S4.Text2 &&
                w.PLCKey6_S5.Type == this.PLCKey6_S5.Type && w.PLCKey6_S5.Function == this.PLCKey6_S5.Function && w.PLCKey6_S5.Text2 == this.PLCKey6_S5.Text2 &&
                w.PLCKey6_S6.Type == this.PLCKey6_S6.Type && w.PLCKey6_S6.Function == this.PLCKey6_S6.Function && w.PLCKey6_S6.Text2 == this.PLCKey6_S6.Text2 &&
                w.PLCKey7_F1.Type == this.PLCKey7_F1.Type && w.PLCKey7_F1.Function == this.PLCKey7_F1.Function && w.PLCKey7_F1.Text2 == this.PLCKey7_F1.Text2 &&
                w.PLCKey7_F2.Type == this.PLCKey7_F2.Type && w.PLCKey7_F2.Function == this.PLCKey7_F2.Function && w.PLCKey7_F2.Text2 == this.PLCKey7_F2.Text2 &&
                w.PLCKey7_F3.Type == this.PLCKey7_F3.Type && w.PLCKey7_F3.Function == this.PLCKey7_F3.Function && w.PLCKey7_F3.Text2 == this.PLCKey7_F3.Text2 &&
                w.PLCKey7_F4.Type == this.PLCKey7_F4.Type && w.PLCKey7_F4.Function == this.PLCKey7_F4.Function && w.PLCKey7_F4.Text2 == this.PLCKey7_F4.Text2 &&
                w.PLCKey7_F5.Type == this.PLCKey7_F5.Type && w.PLCKey7_F5.Function == this.PLCKey7_F5.Function && w.PLCKey7_F5.Text2 == this.PLCKey7_F5.Text2 &&
                w.PLCKey7_F6.Type == this.PLCKey7_F6.Type && w.PLCKey7_F6.Function == this.PLCKey7_F6.Function && w.PLCKey7_F6.Text2 == this.PLCKey7_F6.Text2 &&
                w.PLCKey7_F7.Type == this.PLCKey7_F7.Type && w.PLCKey7_F7.Function == this.PLCKey7_F7.Function && w.PLCKey7_F7.Text2 == this.PLCKey7_F7.Text2 &&
                w.PLCKey7_S3.Type == this.PLCKey7_S3.Type && w.PLCKey7_S3.Function == this.PLCKey7_S3.Function && w.PLCKey7_S3.Text2 == this.PLCKey7_S3.Text2 &&
                w.PLCKey7_S4.Type == this.PLCKey7_S4.Type && w.PLCKey7_S4.Function == this.PLCKey7_S4.Function && w.PLCKey7_S4.Text2 == this.PLCKey7_S4.Text2 &&
                w.PLCKey7_S5.Type == this.PLCKey7_S5.Type && w.PLCKey7_S5.Function == this.PLCKey7_S5.Function && w.PLCKey7_S5.Text2 == this.PLCKey7_S5.Text2 &&
                w.PLCKey7_S6.Type == this.PLCKey7_S6.Type && w.PLCKey7_S6.Function == this.PLCKey7_S6.Function && w.PLCKey7_S6.Text2 == this.PLCKey7_S6.Text2 &&
                w.PLCKey8_F1.Type == this.PLCKey8_F1.Type && w.PLCKey8_F1.Function == this.PLCKey8_F1.Function && w.PLCKey8_F1.Text2 == this.PLCKey8_F1.Text2 &&
                w.PLCKey8_F2.Type == this.PLCKey8_F2.Type && w.PLCKey8_F2.Function == this.PLCKey8_F2.Function && w.PLCKey8_F2.Text2 == this.PLCKey8_F2.Text2 &&
                w.PLCKey8_F3.Type == this.PLCKey8_F3.Type && w.PLCKey8_F3.Function == this.PLCKey8_F3.Function && w.PLCKey8_F3.Text2 == this.PLCKey8_F3.Text2 &&
                w.PLCKey8_F4.Type == this.PLCKey8_F4.Type && w.PLCKey8_F4.Function == this.PLCKey8_F4.Function && w.PLCKey8_F4.Text2 == this.PLCKey8_F4.Text2 &&
                w.PLCKey8_F5.Type == this.PLCKey8_F5.Type && w.PLCKey8_F5.Function == this.PLCKey8_F5.Function && w.PLCKey8_F5.Text2 == this.PLCKey8_F5.Text2 &&
                w.PLCKey8_F6.Type == this.PLCKey8_F6.Type && w.PLCKey8_F6.Function == this.PLCKey8_F6.Function && w.PLCKey8_F6.Text2 == this.PLCKey8_F6.Text2 &&
                w.PLCKey8_F7.Type == this.PLCKey8_F7.Type && w.PLCKey8_F7.Function == this.PLCKey8_F7.Function && w.PLCKey8_F7.Text2 == this.PLCKey8_F7.Text2 &&
                w.PLCKey8_S3.Type == this.PLCKey8_S3.Type && w.PLCKey8_S3.Function == this.PLCKey8_S3.Function && w.PLCKey8_S3.Text2 == this.PLCKey8_S3.Text2 &&
                w.PLCKey8_S4.Type == this.PLCKey8_S4.Type && w.PLCKey8_S4.Function == this.PLCKey8_S4.Function && w.PLCKey8_S4.Text2 == this.PLCKey8_S4.Text2 &&
                w.PLCKey8_S5.Type == this.PLCKey8_S5.Type && w.PLCKey8_S5.Function == this.PLCKey8_S5.Function && w.PLCKey8_S5.Text2 == this.PLCKey8_S5.Text2 &&
                w.PLCKey8_S6.Type == this.PLCKey8_S6.Type && w.PLCKey8_S6.Function == this.PLCKey8_S6.Function && w.PLCKey8_S6.Text2 == this.PLCKey8_S6.Text2 &&
                w.PLCKey9_F1.Type == this.PLCKey9_F1.Type && w.PLCKey9_F1.Function == this.PLCKey9_F1.Function && w.PLCKey9_F1.Text2 == this.PLCKey9_F1.Text2 &&
                w.PLCKey9_F2.Type == this.PLCKey9_F2.Type && w.PLCKey9_F2.Function == this.PLCKey9_F2.Function && w.PLCKey9_F2.Text2 == this.PLCKey9_F2.Text2 &&
                w.PLCKey9_F3.Type == this.PLCKey9_F3.Type && w.PLCKey9_F3.Function == this.PLCKey9_F3.Function && w.PLCKey9_F3.Text2 == this.PLCKey9_F3.Text2 &&
                w.PLCKey9_F4.Type == this.PLCKey9_F4.Type && w.PLCKey9_F4.Function == this.PLCKey9_F4.Function && w.PLCKey9_F4.Text2 == this.PLCKey9_F4.Text2 &&
                w.PLCKey9_F5.Type == this.PLCKey9_F5.Type && w.PLCKey9_F5.Function == this.PLCKey9_F5.Function && w.PLCKey9_F5.Text2 == this.PLCKey9_F5.Text2 &&
                w.PLCKey9_F6.Type == this.PLCKey9_F6.Type && w.PLCKey9_F6.Function == this.PLCKey9_F6.Function && w.PLCKey9_F6.Text2 == this.PLCKey9_F6.Text2 &&
                w.PLCKey9_F7.Type == this.PLCKey9_F7.Type && w.PLCKey9_F7.Function == this.PLCKey9_F7.Function && w.PLCKey9_F7.Text2 == this.PLCKey9_F7.Text2 &&
                w.PLCKey9_S3.Type == this.PLCKey9_S3.Type && w.PLCKey9_S3.Function == this.PLCKey9_S3.Function && w.PLCKey9_S3.Text2 == this.PLCKey9_S3.Text2 &&
                w.PLCKey9_S4.Type == this.PLCKey9_S4.Type && w.PLCKey9_S4.Function == this.PLCKey9_S4.Function && w.PLCKey9_S4.Text2 == this.PLCKey9_S4.Text2 &&
                w.PLCKey9_S5.Type == this.PLCKey9_S5.Type && w.PLCKey9_S5.Function == this.PLCKey9_S5.Function && w.PLCKey9_S5.Text2 == this.PLCKey9_S5.Text2 &&
                w.PLCKey9_S6.Type == this.PLCKey9_S6.Type && w.PLCKey9_S6.Function == this.PLCKey9_S6.Function && w.PLCKey9_S6.Text2 == this.PLCKey9_S6.Text2 &&
                w.PLCKey10_F1.Type == this.PLCKey10_F1.Type && w.PLCKey10_F1.Function == this.PLCKey10_F1.Function && w.PLCKey10_F1.Text2 == this.PLCKey10_F1.Text2 &&
                w.PLCKey10_F2.Type == this.PLCKey10_F2.Type && w.PLCKey10_F2.Function == this.PLCKey10_F2.Function && w.PLCKey10_F2.Text2 == this.PLCKey10_F2.Text2 &&
                w.PLCKey10_F3.Type == this.PLCKey10_F3.Type && w.PLCKey10_F3.Function == this.PLCKey10_F3.Function && w.PLCKey10_F3.Text2 == this.PLCKey10_F3.Text2 &&
                w.PLCKey10_F4.Type == this.PLCKey10_F4.Type && w.PLCKey10_F4.Function == this.PLCKey10_F4.Function && w.PLCKey10_F4.Text2 == this.PLCKey10_F4.Text2 &&
                w.PLCKey10_F5.Type == this.PLCKey10_F5.Type && w.PLCKey10_F5.Function == this.PLCKey10_F5.Function && w.PLCKey10_F5.Text2 == this.PLCKey10_F5.Text2 &&
                w.PLCKey10_F6.Type == this.PLCKey10_F6.Type && w.PLCKey10_F6.Function == this.PLCKey10_F6.Function && w.PLCKey10_F6.Text2 == this.PLCKey10_F6.Text2 &&
                w.PLCKey10_F7.Type == this.PLCKey10_F7.Type && w.PLCKey10_F7.Function == this.PLCKey10_F7.Function && w.PLCKey10_F7.Text2 == this.PLCKey10_F7.Text2 &&
                w.PLCKey10_S3.Type == this.PLCKey10_S3.Type && w.PLCKey10_S3.Function == this.PLCKey10_S3.Function && w.PLCKey10_S3.Text2 == this.PLCKey10_S3.Text2 &&
                w.PLCKey10_S4.Type == this.PLCKey10_S4.Type && w.PLCKey10_S4.Function == this.PLCKey10_S4.Function && w.PLCKey10_S4.Text2 == this.PLCKey10_S4.Text2 &&
                w.PLCKey10_S5.Type == this.PLCKey10_S5.Type && w.PLCKey10_S5.Function == this.PLCKey10_S5.Function && w.PLCKey10_S5.Text2 == this.PLCKey10_S5.Text2 &&
                w.PLCKey10_S6.Type == this.PLCKey10_S6.Type && w.PLCKey10_S6.Function == this.PLCKey10_S6.Function && w.PLCKey10_S6.Text2 == this.PLCKey10_S6.Text2 &&
                w.PLCKey11_F1.Type == this.PLCKey11_F1.Type && w.PLCKey11_F1.Function == this.PLCKey11_F1.Function && w.PLCKey11_F1.Text2 == this.PLCKey11_F1.Text2 &&
                w.PLCKey11_F2.Type == this.PLCKey11_F2.Type && w.PLCKey11_F2.Function == this.PLCKey11_F2.Function && w.PLCKey11_F2.Text2 == this.PLCKey11_F2.Text2 &&
                w.PLCKey11_F3.Type == this.PLCKey11_F3.Type && w.PLCKey11_F3.Function == this.PLCKey11_F3.Function && w.PLCKey11_F3.Text2 == this.PLCKey11_F3.Text2 &&
                w.PLCKey11_F4.Type == this.PLCKey11_F4.Type && w.PLCKey11_F4.Function == this.PLCKey11_F4.Function && w.PLCKey11_F4.Text2 == this.PLCKey11_F4.Text2 &&
                w.PLCKey11_F5.Type == this.PLCKey11_F5.Type && w.PLCKey11_F5.Function == this.PLCKey11_F5.Function && w.PLCKey11_F5.Text2 == this.PLCKey11_F5.Text2 &&
                w.PLCKey11_F6.Type == this.PLCKey11_F6.Type && w.PLCKey11_F6.Function == this.PLCKey11_F6.Function && w.PLCKey11_F6.Text2 == this.PLCKey11_F6.Text2 &&
                w.PLCKey11_F7.Type == this.PLCKey11_F7.Type && w.PLCKey11_F7.Function == this.PLCKey11_F7.Function && w.PLCKey11_F7.Text2 == this.PLCKey11_F7.Text2 &&
                w.PLCKey11_S3.Type == this.PLCKey11_S3.Type && w.PLCKey11_S3.Function == this.PLCKey11_S3.Function && w.PLCKey11_S3.Text2 == this.PLCKey11_S3.Text2 &&
                w.PLCKey11_S4.Type == this.PLCKey11_S4.Type && w.PLCKey11_S4.Function == this.PLCKey11_S4.Function && w.PLCKey11_S4.Text2 == this.PLCKey11_S4.Text2 &&
                w.PLCKey11_S5.Type == this.PLCKey11_S5.Type && w.PLCKey11_S5.Function == this.PLCKey11_S5.Function && w.PLCKey11_S5.Text2 == this.PLCKey11_S5.Text2 &&
                w.PLCKey11_S6.Type == this.PLCKey11_S6.Type && w.PLCKey11_S6.Function == this.PLCKey11_S6.Function && w.PLCKey11_S6.Text2 == this.PLCKey11_S6.Text2 &&
                w.PLCKey12_F1.Type == this.PLCKey12_F1.Type && w.PLCKey12_F1.Function == this.PLCKey12_F1.Function && w.PLCKey12_F1.Text2 == this.PLCKey12_F1.Text2 &&
                w.PLCKey12_F2.Type == this.PLCKey12_F2.Type && w.PLCKey12_F2.Function == this.PLCKey12_F2.Function && w.PLCKey12_F2.Text2 == this.PLCKey12_F2.Text2 &&
                w.PLCKey12_F3.Type == this.PLCKey12_F3.Type && w.PLCKey12_F3.Function == this.PLCKey12_F3.Function && w.PLCKey12_F3.Text2 == this.PLCKey12_F3.Text2 &&
                w.PLCKey12_F4.Type == this.PLCKey12_F4.Type && w.PLCKey12_F4.Function == this.PLCKey12_F4.Function && w.PLCKey12_F4.Text2 == this.PLCKey12_F4.Text2 &&
                w.PLCKey12_F5.Type == this.PLCKey12_F5.Type && w.PLCKey12_F5.Function == this.PLCKey12_F5.Function && w.PLCKey12_F5.Text2 == this.PLCKey12_F5.Text2 &&
                w.PLCKey12_F6.Type == this.PLCKey12_F6.Type && w.PLCKey12_F6.Function == this.PLCKey12_F6.Function && w.PLCKey12_F6.Text2 == this.PLCKey12_F6.Text2 &&
                w.PLCKey12_F7.Type == this.PLCKey12_F7.Type && w.PLCKey12_F7.Function == this.PLCKey12_F7.Function && w.PLCKey12_F7.Text2 == this.PLCKey12_F7.Text2
                )
            {
                // Reached only when all 384 terms held.
                return true;
            }

            // Reached as soon as any single term differs.
            return false;
        }

        /// <summary>
        /// Returns the hash from System.Object, the implicit base of this class. The value
        /// therefore belongs to the instance and is not computed from the 128 keys that Equals
        /// reads.
        /// </summary>
        public override int GetHashCode()
        {

            // Reads no key property, so setting keys leaves an instance's hash unchanged.
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the PLCKeyType values of one group as a new list, chosen by property name rather
        /// than by the GroupSettings attribute. For example, idx = 3 builds the prefix "PLCKey3_"
        /// and yields group 3's eleven values, and idx = 12 yields seven. An idx of 0, 13 or any
        /// negative number matches no name and gives an empty list rather than an error. Adding to
        /// or removing from the returned list leaves this object's properties as they were.
        /// </summary>
        public System.Collections.Generic.List<PLCKeyType> GetPLCKeys(int idx)
        {
            // GetType() gives the runtime type, so public properties declared in a derived class
            // that share the prefix would be picked up too, and each value is cast to PLCKeyType
            // as it is read. The list keeps the order in which reflection returns the properties,
            // and the code imposes no order of its own. Every call repeats the reflection lookup
            // rather than caching it.
            return this.GetType().GetProperties().Where(x => x.Name.StartsWith($"PLCKey{idx}_")).Select(y => (PLCKeyType)y.GetValue(this)).ToList();
        }

        #endregion

        #endregion

    }
}
