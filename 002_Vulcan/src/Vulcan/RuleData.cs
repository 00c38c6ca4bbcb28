/*
 * Reads a set of cutting-rule parameters, mostly grouped in large, medium and small triples, from
 * a binary stream. Populate walks the public properties of the target object by reflection and
 * reads one value per property, picking the reader call from the property's type. The stream must
 * therefore hold values in the same order, and with the same widths, as the properties are
 * returned. A static version value, shared with the database reader, decides whether some listed
 * properties are skipped instead of read.
 */
using CAMLib;

using System;
using System.IO;
using System.Linq;

namespace Vulcan
{
    public class RuleData
    {
        /// <summary>
        /// Populate reads in property order, so adding, removing or reordering any property here
        /// changes which stream bytes land in every later property.
        /// </summary>
        public string Name { get; set; }

        public float LargeGeomSize { get; set; }
        public float MediumGeomSize { get; set; }
        public float SmallGeomSize { get; set; }

        public float LargeAppRadius { get; set; }
        public float MediumAppRadius { get; set; }
        public float SmallAppRadius { get; set; }

        public float LargeEscRadius { get; set; }
        public float MediumEscRadius { get; set; }
        public float SmallEscRadius { get; set; }

        public float LargeAppLength { get; set; }
        public float MediumAppLength { get; set; }
        public float SmallAppLength { get; set; }

        public float LargeEscAngle { get; set; }
        public float MediumEscAngle { get; set; }
        public float SmallEscAngle { get; set; }

        public float LargeEscLength { get; set; }
        public float MediumEscLength { get; set; }
        public float SmallEscLength { get; set; }

        /// <summary>
        /// These properties are double, so each consumes eight bytes, unlike the four-byte float
        /// properties above; changing a property's type shifts every read after it.
        /// </summary>
        public double LargeReducedApp { get; set; }
        public double MediumReducedApp { get; set; }
        public double SmallReducedApp { get; set; }

        public double LargeReducedApp2 { get; set; }
        public double MediumReducedApp2 { get; set; }
        public double SmallReducedApp2 { get; set; }

        public float LargePierce { get; set; }
        public float MediumPierce { get; set; }
        public float SmallPierce { get; set; }

        public float LargeNoPierceZone { get; set; }
        public float MediumNoPierceZone { get; set; }
        public float SmallNoPierceZone { get; set; }

        public float LargeMinDist { get; set; }
        public float MediumMinDist { get; set; }
        public float SmallMinDist { get; set; }

        public int LargeApproachType { get; set; }
        public int MediumApproachType { get; set; }
        public int SmallApproachType { get; set; }

        /// <summary>
        /// Each bool is read as a single byte.
        /// </summary>
        public bool LargeDwellAfterApproach { get; set; }
        public bool MediumDwellAfterApproach { get; set; }
        public bool SmallDwellAfterApproach { get; set; }

        public int LargeIsPreCut { get; set; }
        public int MediumIsPreCut { get; set; }
        public int SmallIsPreCut { get; set; }

        public float PreCutLen { get; set; }

        public int LargeIsRound { get; set; }
        public int MediumIsRound { get; set; }
        public int SmallIsRound { get; set; }

        public int LargeIsLoop { get; set; }
        public int MediumIsLoop { get; set; }
        public int SmallIsLoop { get; set; }

        public int PreferredLoop { get; set; }

        public double LargeMinCornerRoundingRadius { get; set; }
        public double MediumMinCornerRoundingRadius { get; set; }
        public double SmallMinCornerRoundingRadius { get; set; }

        public double LargeMaxCornerRoundingRadius { get; set; }
        public double MediumMaxCornerRoundingRadius { get; set; }
        public double SmallMaxCornerRoundingRadius { get; set; }

        public double LargeMinLoopRadius { get; set; }
        public double MediumMinLoopRadius { get; set; }
        public double SmallMinLoopRadius { get; set; }

        public double LargeMinLoopAngle { get; set; }
        public double MediumMinLoopAngle { get; set; }
        public double SmallMinLoopAngle { get; set; }

        public double LargeMaxLoopRadius { get; set; }
        public double MediumMaxLoopRadius { get; set; }
        public double SmallMaxLoopRadius { get; set; }

        public double LargeMaxLoopAngle { get; set; }
        public double MediumMaxLoopAngle { get; set; }
        public double SmallMaxLoopAngle { get; set; }

        public double LargeMaxRoundAngle { get; set; }
        public double MediumMaxRoundAngle { get; set; }
        public double SmallMaxRoundAngle { get; set; }

        public double LargeMinDiameter { get; set; }
        public double MediumMinDiameter { get; set; }
        public double SmallMinDiameter { get; set; }

        public double LargeMinLineLength { get; set; }
        public double MediumMinLineLength { get; set; }
        public double SmallMinLineLength { get; set; }

        public double PA_DEF_UMLAUFSINN_OUT { get; set; }



        /// <summary>
        /// When obj is null, this instance is filled; otherwise the properties of obj's runtime
        /// type are filled from br, so other classes can reuse the same routine.
        /// </summary>
        public void Populate(BinaryReader br, Object obj = null)
        {
            if (obj == null)
                obj = this;

            System.Reflection.PropertyInfo[] myPropertyInfo;

            // Get the properties of 'Type' class object.
            myPropertyInfo = obj.GetType().GetProperties();

            // A property is skipped only when all three hold: the version equals "TMM LTT: V1",
            // the version differs from Lib.LTTBinVersion, and the property's name is in
            // SkipV2Props. A skipped property consumes no bytes and keeps its current value.
            bool skipProps = TrumpfLaserDBData.Version == "TMM LTT: V1";
            var isBinV2 = TrumpfLaserDBData.Version != Lib.LTTBinVersion;
            foreach (System.Reflection.PropertyInfo propertyInfo in myPropertyInfo)
            {
                //If old version and this is bin v2 then skip the props that are only in Bin V2
                if (isBinV2 && skipProps && TrumpfLaserDBData.SkipV2Props.Contains(propertyInfo.Name))
                    continue;

                // For example, if Name is returned first and LargeGeomSize next, the reader
                // consumes the string's length prefix and characters, then four bytes for the
                // float.
                var p = propertyInfo.PropertyType;

                // Any property type without a case here is passed over without a read, so it
                // consumes no bytes and keeps its value.
                switch (p)
                {
                    case Type intType when p == typeof(int):
                        propertyInfo.SetValue(obj, br.ReadInt32());
                        break;
                    // ReadString expects a length-prefixed string, so the prefix is consumed along
                    // with the characters.
                    case Type stringType when p == typeof(string):
                        propertyInfo.SetValue(obj, br.ReadString());
                        break;
                    case Type doubleType when p == typeof(double):
                        propertyInfo.SetValue(obj, br.ReadDouble());
                        break;
                    case Type floatType when p == typeof(float):
                        propertyInfo.SetValue(obj, br.ReadSingle());
                        break;
                    case Type boolType when p == typeof(bool):
                        propertyInfo.SetValue(obj, br.ReadBoolean());
                        break;
                }
            }
        }
    }
}
