/*
 * Reads a binary laser parameter table into LTTData and its section objects by reflection, then
 * flattens them into numbered STAMM rows. Populate walks an object's properties and reads one
 * value per property from the BinaryReader, choosing the width by the property's type. It passes
 * over names on the static TrumpfLaserDBData skip lists, including those the file's version lacks,
 * and recurses into each section after creating a fresh instance on this LTTData. Along the way it
 * copies pierce settings into PierceNormal.PierceInfo under fixed keys. PopulateSTAMM must run
 * after Populate has set every section; it maps each Int32, String or Double property's
 * LTTPFieldId through mSTAMMIds and appends the STAMM id and the value's text to STAMMData. The
 * binary layout is therefore fixed by the order in which reflection yields the properties,
 * together with the static version string and skip lists.
 */
using PelbeRex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Vulcan {
    // Class for reading binary Trumpf laser DB
    public class LTTData {
        /// <summary>
        /// Populate reads these top-level fields before the sections: HeadType as a 4-byte Int32,
        /// and LaserType and Name as length-prefixed strings, in the order reflection returns them.
        /// Field ids 2330 and 2640 map to themselves in mSTAMMIds. Id 10 has no entry, so Name
        /// never produces a STAMM row.
        /// </summary>
        [LTTPFieldId(2330)][LTTParamId(2330)]     public int    HeadType { get; set; }
        [LTTPFieldId(2640)][LTTParamId(2640)]     public string LaserType { get; set; }
        [LTTPFieldId(10)  ][LTTParamId(10)  ]     public string Name { get; set; }

        /// <summary>
        /// Populate creates a fresh section instance for each of these when it meets the property's
        /// type, then fills it from the same reader by a recursive call. Until then a section is
        /// null, and PopulateSTAMM throws on a null section.
        /// </summary>
        [Order(333)] public General                General {get; set;}
        [Order(334)] public GeneralCut             GeneralCut {get; set;}
        [Order(335)] public CuttingLargeContour    CuttingLargeContour {get; set;}
        [Order(336)] public LaserPowerCtrl         LaserPowerCtrl {get; set;}
        [Order(337)] public CuttingMediumContour   CuttingMediumContour {get; set;}
        [Order(338)] public CuttingSmallContour    CuttingSmallContour {get; set;}
        [Order(339)] public PierceNormal           PierceNormal {get; set;}
        [Order(340)] public PierceGentle           PierceGentle {get; set;}
        [Order(341)] public PierceGentleLevel2     PierceGentleLevel2 {get; set;}
        [Order(342)] public PierceGentleLevel3     PierceGentleLevel3 {get; set;}
        [Order(343)] public PierceWidening         PierceWidening {get; set;}
        [Order(344)] public Vaporize               Vaporize {get; set;}
        [Order(345)] public Marking                Marking {get; set;}
        [Order(346)] public DotMarking             DotMarking {get; set;}
        [Order(347)] public CuttingHeadData        CuttingHeadData {get; set;}

        /// <summary>
        /// PopulateSTAMM writes its output here as pairs of STAMM id and value text, in the order
        /// it visits objects and properties. The list starts empty and is only appended to, so
        /// calling PopulateSTAMM twice adds every row again. Its List type has no case in
        /// Populate's switch, so it never takes bytes from the reader.
        /// </summary>
        [Skip] public List<Tuple<short, string>> STAMMData { get; set; } = new();

        /// <summary>
        /// These strings are compared against PropertyType.Name, so only int, string and double
        /// properties reach STAMM. Enum-typed properties are left out because their type name is
        /// the enum's own name, such as EGasType. Float properties are also left out, since their
        /// type name is Single, even when their field id is mapped.
        /// </summary>
        private string[] mPrimitives = new string[] { "Int32", "String", "Double" };

        /// <summary>
        /// Maps an LTTPFieldId value to its STAMM parameter id. For the properties shown, the
        /// target equals the property's LTTParamId: General.LaserPower goes 6001 → 90 and
        /// GeneralCut.CutAcceleration goes 6101 → 190. Ids without an entry, such as General.LDMId
        /// 6000, produce no row. Keys must stay unique, because a duplicate in this collection
        /// initializer makes Dictionary.Add throw when LTTData is constructed.
        /// </summary>
        private Dictionary<short, short> mSTAMMIds = new Dictionary<short, short>
                                                     {
                                                         { 6001, 90 },
                                                         { 100, 100 },
                                                         { 6002, 110 },
                                                         { 6003, 120 },
                                                         { 130, 130 },
                                                         { 6004, 140 },
                                                         { 6005, 150 },
                                                         { 6006, 160 },
                                                         { 6100, 180 },
                                                         { 6101, 190 },
                                                         { 6102, 200 },
                                                         { 6103, 220 },
                                                         { 6104, 230 },
                                                         { 6200, 240 },
                                                         { 6300, 250 },
                                                         { 6301, 260 },
                                                         { 6302, 270 },
                                                         { 6303, 280 },
                                                         { 6304, 290 },
                                                         { 6350, 300 },
                                                         { 6351, 310 },
                                                         { 6352, 320 },
                                                         { 6353, 330 },
                                                         { 6354, 340 },
                                                         { 6500, 350 },
                                                         { 6600, 360 },
                                                         { 6601, 370 },
                                                         { 6602, 380 },
                                                         { 6603, 390 },
                                                         { 6604, 400 },
                                                         { 6650, 410 },
                                                         { 6651, 420 },
                                                         { 6652, 430 },
                                                         { 6653, 440 },
                                                         { 6654, 450 },
                                                         { 6700, 460 },
                                                         { 6800, 470 },
                                                         { 6801, 480 },
                                                         { 6802, 490 },
                                                         { 6803, 500 },
                                                         { 6804, 510 },
                                                         { 6850, 520 },
                                                         { 6851, 530 },
                                                         { 6852, 540 },
                                                         { 6853, 550 },
                                                         { 6854, 560 },
                                                         { 7001, 580 },
                                                         { 7003, 600 },
                                                         { 7004, 610 },
                                                         { 7005, 620 },
                                                         { 7006, 630 },
                                                         { 7007, 640 },
                                                         { 7300, 650 },
                                                         { 7302, 670 },
                                                         { 7303, 680 },
                                                         { 7304, 690 },
                                                         { 7305, 700 },
                                                         { 7306, 710 },
                                                         { 7900, 720 },
                                                         { 7901, 730 },
                                                         { 7902, 740 },
                                                         { 7903, 750 },
                                                         { 7904, 760 },
                                                         { 7905, 770 },
                                                         { 7906, 780 },
                                                         { 7907, 790 },
                                                         { 8000, 800 },
                                                         { 8001, 810 },
                                                         { 8002, 820 },
                                                         { 8003, 830 },
                                                         { 8004, 840 },
                                                         { 8005, 850 },
                                                         { 8006, 860 },
                                                         { 8100, 870 },
                                                         { 8150, 880 },
                                                         { 8151, 890 },
                                                         { 8152, 900 },
                                                         { 8153, 910 },
                                                         { 8154, 920 },
                                                         { 8155, 930 },
                                                         { 8200, 940 },
                                                         { 8201, 950 },
                                                         { 8202, 960 },
                                                         { 8203, 970 },
                                                         { 8204, 980 },

                                                         { 6007, 1100 }, // 1100 Trumpf special flag
                                                         { 6501, 1130 }, // 1130 W - soft
                                                         { 6201, 1120 }, // 1120 W - soft
                                                         { 6701, 1140 }, // 1140 W - soft
                                                         { 6105, 1160 }, // 1160 high acc
                                                         
                                                         { 6450, 1760 },
                                                         { 6451, 1950 },
                                                         { 6452, 1960 },
                                                         { 6453, 1970 },
                                                         { 6454, 1980 },
                                                         { 6455, 1990 },
                                                         { 6456, 2000 },
                                                         { 6457, 2010 },
                                                         { 6458, 2020 },
                                                         { 6106, 2060 }, // 2060 W - high acc

                                                         { 7102, 2090 }, // 2090 Entschärfung - Schalter aktiv
                                                         { 7104, 2100 }, // 2100 Schnelldurchstanzen - Schalter aktiv
                                                         { 7105, 2120 }, // 2120 Entschärfung Kanalüberwachung - Schalter aktiv
                                                         { 7106, 2130 }, // 2130 Entschärfung Schweissüberwachung - Schalter aktiv
                                                         { 7107, 2140 }, // 2140 Entschärfung Hydraulische Festigkeit - Schalter aktiv
                                                         { 7108, 2150 }, // 5010 Widening bei normalem Einstechen - Schalter aktiv (ehem. 2150)
                                                         //-----Standalone
                                                         { 7400, 2180 }, // 2180 Einstechen normal - Schalter aktiv
                                                         { 7401, 2190 }, // 2190 Einstechen innen - Schalter aktiv
                                                         { 7402, 2200 }, // 2200 Einstechen außen - Schalter aktiv
                                                         { 7403, 2210 }, // 2210 Einstechen innen definierter Ort - Schalter aktiv
                                                         { 7404, 2220 }, // 2220 Einstechen außen definierter Ort - Schalter aktiv
                                                         { 7405, 2230 }, // 2230 Einstechen innen - Schalter aktiv
                                                         { 7406, 2240 }, // 2240 Einstechen außen - Schalter aktiv
                                                         { 7407, 2250 }, // 2250 Einstechen innen definierter Ort - Schalter aktiv
                                                         { 7408, 2260 }, // 2260 Einstechen außen definierter Ort - Schalter aktiv

                                                         /* Flag parameters #################################################################################################################################*/
                                                         /* Presets for process materials ###################################################################################################################*/
                                                         { 2330, 2330 }, // 2330 EKM: DCU1000 A-B-C-S-F
                                                         /* Presets for process materials ------------------------------------------------------------------------- Added for BK 352630 ----*/
                                                         { 8008, 2360 }, // 2360 LaserPower direkt setzen
                                                         { 8009, 2370 }, // 2370 LaserPower zu SP addieren
                                                         { 7909, 2380 }, // 2380 TimeSuppress direkt setzen
                                                         { 7910, 2390 }, // 2390 TimeSuppress zu SP addieren
                                                         { 8010, 2400 }, // 2400 FeedRate direkt setzen
                                                         { 7911, 2410 }, // 2410 FeedRate an SP multiplizieren
                                                         /* -------------------------------------------------------------------------------------------------------------- End of BK 352630 ----*/
                                                         { 2640, 2640 }, // 2640 EKB Lasertype
                                                         { 2650, 2650 }, // 2650 EKB Film
                                                         { 2660, 2660 }, // 2660 EKB surface treatment
                                                         { 2670, 2670 }, // 2670 EKB proc type
                                                         { 2680, 2680 }, // 2680 EKB proc options
                                                         /* end of flag parameters ##########################################################################################################################*/
                                                         { 6206, 2760 }, // 2760 W - contour lateral blast (Enable)//X
                                                         { 6506, 2770 }, // 2770 W - contour lateral blast (Enable)//X
                                                         { 6706, 2780 }, // 2780 W - contour lateral blast (Enable)//X
                                                         { 6207, 2970 }, // 2970 W - contour lateral blast (Enable)//X
                                                         { 6507, 2980 }, // 2980 W - contour lateral blast (Enable)//X
                                                         { 6707, 2990 }, // 2990 W - contour lateral blast (Enable)//X

                                                         { 7410, 3010 }, // 3010 Entschärfung: Durchstanzen - Schalter aktiv
                                                         { 7912, 3020 }, // 3020 Entschärfung: Durchstanzen - Stanzzeit - PSet
                                                         { 8011, 3030 }, // 3030 Artikelwiederholung
                                                         { 8102, 3040 }, // 3040 Entschärfung Anzahl Entweichversuche
                                                         { 7411, 3080 }, // 3080 Schweissüberwachung
                                                         { 6708, 3130 }, // 3130 W - caustic cut (Enable)//X
                                                         { 6508, 3140 }, // 3140 W - caustic cut (Enable)//X
                                                         { 6208, 3150 }, // 3150 W - caustic cut (Enable)//X

                                                         { 7413, 3700 }, // 3700 HPE modulation
                                                         { 7500, 3710 }, // 3710 rectangular modulation function
                                                         { 7501, 3720 }, // 3720 power reduction (Pdiff) LM
                                                         { 7503, 3740 }, // 3740 repetition rate during acceleration / deceleration(proz)
                                                         { 7504, 3750 }, // 3750 laser power reproducibility(W)
                                                         { 7505, 3760 }, // 3760 pulse duration(ms)
                                                         { 7506, 3770 }, // 3770 time(ms) Gaussian pulse
                                                         { 7507, 3780 }, // 3780 Tau(ms)
                                                         { 7508, 3790 }, // 3790 mod frequency
                                                         { 7510, 3810 }, // 3810 rectangular acceleration
                                                         { 7511, 3820 }, // 3820 Overlap
                                                         { 7512, 3830 }, // 3830 Feedrate
                                                         { 7600, 3840 }, // 3840 Hpp ramp function
                                                         { 7601, 3850 }, // 3850 Power reduction (Pdiff) HM
                                                         { 7603, 3870 }, // 3870 repetition rate during acceleration/deceleration(proz)
                                                         { 7604, 3880 }, // 3880 laser power reproducibility(W)
                                                         { 7605, 3890 }, // 3890 pulse duration(ms)
                                                         { 7606, 3900 }, // 3900 time(ms) Gaussian pulse
                                                         { 7607, 3910 }, // 3910 Tau(ms)
                                                         { 7608, 3920 }, // 3920 mod frequency
                                                         { 7610, 3940 }, // 3940 Rampe Setpoint changes
                                                         { 7611, 3950 }, // 3950 Overlap
                                                         { 7612, 3960 }, // 3960 Feedrate
                                                         { 7414, 3980 }, // 3980 Ausblaszeit ändern
                                                         { 7700, 4000 }, // 4000 Mini-Levelling Korrektur
                                                         { 7701, 4010 }, // 4010 Mini-Levelling Korrektur fest
                                                         { 7702, 4020 }, // 4020 Eintauchmethode aktiv
                                                         { 7703, 4030 }, // 4030 Eintauchmethode abschalten innen
                                                         { 7704, 4040 }, // 4040 Eintauchmethode abschalten außen
                                                         { 7705, 4050 }, // 4050 LeadInWidth
                                                         { 7706, 4060 }, // 4060 LeadInRefPower
                                                         { 7800, 4070 }, // 4070 Mikrojoints closed außen
                                                         { 7802, 4090 }, // 4090 Brückenzeit
                                                         { 7803, 4100 }, // 4100 Taster Mikrojoints closed 
                                                         { 7850, 4110 }, // 4110 nutzung Langstäbe (statt Autom. oder Deform.)
                                                         { 7852, 4130 }, // 4130 Kommandozeilen Name
                                                         { 7853, 4140 }, // 4140 nachträgliche Stegmarkierung

                                                         { 8103, 4280 },
                                                         { 7913, 4290 },

                                                         { 6459, 4500 }, // 4500 LPF lSS
                                                         { 6460, 4510 }, // 4510 LPF nurPlasma
                                                         { 6461, 4520 }, // 4520 LPF nurO2
                                                         { 6462, 4530 }, // 4530 LPF O2+Bypress

                                                         { 6210, 4560 }, // 4560 W - lateral blast (Enable)
                                                         { 6510, 4570 }, // 4570 W - lateral blast (Enable)
                                                         { 6710, 4580 }, // 4580 W - lateral blast (Enable)

                                                         { 7201, 4600 }, // 4600 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4048 (Bypress) für Soft- im Code.
                                                         { 7202, 4610 }, // 4610 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4049 (Bypress) für Soft- im Code.
                                                         { 7203, 4620 }, // 4620 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4050 (Bypress) für Soft- im Code.
                                                         { 7204, 4630 }, // 4630 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4051 (Bypress) für Soft- im Code.
                                                         { 7205, 4640 }, // 4640 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4052 (Bypress) für Soft- im Code.
                                                         { 7206, 4650 }, // 4650 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4053 (Bypress) für Soft- im Code.
                                                         { 7207, 4660 }, // 4660 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4054 (Bypress) für Soft- im Code.
                                                         { 7208, 4670 }, // 4670 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4055 (Bypress) für Soft- im Code.
                                                         { 7209, 4680 }, // 4680 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4056 (Bypress) für Soft- im Code.
                                                         { 7210, 4690 }, // 4690 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4057 (Bypress) für Soft- im Code.
                                                         { 7211, 4700 }, // 4700 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4058 (Bypress) für Soft- im Code.
                                                         { 7212, 4710 }, // 4710 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4059 (Bypress) für Soft- im Code.
                                                         { 7213, 4720 }, // 4720 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 4060 (Bypress) für Soft- im Code.

                                                         { 7914, 4730 }, // 4730 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 3900 (PG DB) für Soft- im Code.
                                                         { 7915, 4740 }, // 4740 änderung nach C7.6 und REV-Datum neuer als 01.06.2012: 3901 (PG DB) für Soft- im Code.

                                                         /* flag parameters ---------------------------------------------------------------------------- Added for EKD ---- */
                                                         { 6211, 4880 }, // 4880 C7.6 und neuer         L_LL_W
                                                         { 6511, 4881 }, // 4881 C7.6 und neuer         L_LL_W
                                                         { 6711, 4882 }, // 4882 C7.6 und neuer         L_LL_W
                                                         { 7215, 4886 }, // 4886 C7.6 und neuer         LowSpeedActFlag
                                                         { 7416, 4887 }, // 4887 C7.6 und neuer         TranspPosFlag
                                                         { 7514, 4888 }, // 4888 C7.6 und neuer         HighPowFlag
                                                         { 7614, 4889 }, // 4889 C7.6 und neuer         HighPowFlag
                                                         { 7804, 4890 }, // 4890 C7.6 und neuer         TSMJflag
                                                         { 7854, 4891 }, // 4891 C7.6 und neuer         SchadVermFlag
                                                         { 7916, 4892 }, // 4892 C7.6 und neuer         AVkreisgroess
                                                         { 8013, 4893 }, // 4893 C7.6 und neuer         AutoStackFlag
                                                         { 8104, 4895 }, // 4895 C7.6 und neuer         ZeitVorsLLflag
                                                                         /* ------------------------------------------------------------------------------ End of EKD ---- */
                                                         { 8205, 5010 }, // 5010 W - widening enable normal
                                                         { 8206, 5020 }, // 5020 W - widening enable 90deg sta
                                                     };

        /// <summary>
        /// Fills obj from br, one value per property in reflection order. The reader's position
        /// after each step is where the next property starts, so one property read with the wrong
        /// width, or skipped wrongly, shifts every value after it. Section-typed properties recurse
        /// on the same reader, and running out of data raises EndOfStreamException from
        /// BinaryReader.
        /// </summary>
        public void Populate(BinaryReader br, object obj = null) {
            // With obj defaulting to this, a caller starts the whole read with Populate(br).
            // Recursive calls pass the section object currently being filled.
            if (obj == null) obj = this;

            // Populate does not consult the Order or field id attributes. The sequence in which
            // GetProperties returns properties alone decides which bytes each one receives.
            foreach (var pi in obj.GetType().GetProperties()) {
                var propName = pi.Name;

                // Skipping goes by property name only and applies at every nesting level. A name
                // listed in SkipProps is passed over in every object that has such a property: no
                // bytes are read and the current value is kept.
                if (TrumpfLaserDBData.SkipProps.Contains(propName)) continue;
                
                // The version comes from static TrumpfLaserDBData state and is read again for each
                // property, so it must hold the file's version string before Populate starts.
                var version = TrumpfLaserDBData.Version;
                
                // Versions are matched as exact strings, so any other spelling counts as neither
                // V1 nor V2.
                bool isV1 = version == "TMM LTT: V1";
                bool isV2 = version == "TMM LTT: V2";
                // A file whose version equals CAMLib.Lib.LTTBinVersion is read with every property
                // not in SkipProps. Only other labels can trigger the version skips below.
                bool isNewVersion = version != CAMLib.Lib.LTTBinVersion;

                // Example: for "TMM LTT: V1", names in SkipV2Props or SkipV3Props are skipped. For
                // "TMM LTT: V2", only names in SkipV3Props are skipped. Any other non-current
                // label skips nothing extra.
                if (isNewVersion) {
                    // These properties read no bytes and keep their initializer values. For
                    // example, GeneralCut.HighAcceleration would stay 7.0 if its name were listed.
                    if (isV1 && (TrumpfLaserDBData.SkipV2Props.Contains(propName) || TrumpfLaserDBData.SkipV3Props.Contains(propName))) continue;
                    if (isV2 && TrumpfLaserDBData.SkipV3Props.Contains(propName)) continue;
                }
                
                // Adding a property of a handled type to LTTData or to any section changes the
                // layout, because it will consume bytes at its position in the property order.
                var type = pi.PropertyType;
                // The property type picks the read: 4 bytes for int and the listed enums, 8 for
                // double, 4 for float, and length-prefixed text for string. Each section type
                // triggers a recursive read.
                switch (type) {
                    // Every listed enum is stored as a 4-byte little-endian Int32, and that
                    // integer is what gets passed to SetValue.
                    case { } t when t == typeof(TrumpfLaserDBData.EGasType) || t == typeof(TrumpfLaserDBData.EFocusDiameter) || t == typeof(TrumpfLaserDBData.ECuttingFlawDetection) ||
                                    t == typeof(TrumpfLaserDBData.EVarimode) || t == typeof(TrumpfLaserDBData.ESwitchingMode) || t == typeof(TrumpfLaserDBData.ELargeContour) ||
                                    t == typeof(TrumpfLaserDBData.EMediumContour) || t == typeof(TrumpfLaserDBData.ELateralAirBlast) || t == typeof(TrumpfLaserDBData.EOilSpray) ||
                                    t == typeof(TrumpfLaserDBData.EPierceSensors) || t == typeof(TrumpfLaserDBData.EPierceMode) || t == typeof(TrumpfLaserDBData.EPGPierceMode) || t == typeof(int):
                        pi.SetValue(obj, br.ReadInt32());
                        break;
                    // BinaryReader.ReadString expects a 7-bit encoded length prefix, followed by
                    // that many bytes of text in the reader's encoding.
                    case { } t when t == typeof(string):
                        pi.SetValue(obj, br.ReadString());
                        break;
                    // A double takes 8 bytes. PopulateSTAMM keeps doubles, writing them as
                    // invariant text.
                    case { } t when t == typeof(double): 
                        pi.SetValue(obj, br.ReadDouble());
                        // Only in V1 files, CuttingLargeContour's ReducedGasPressure is followed
                        // by 4 extra bytes. They are read as a float and dropped so the next
                        // property starts in the right place, which makes that field take 12 bytes
                        // instead of 8.
                        if (isV1 && obj is CuttingLargeContour && propName == "ReducedGasPressure") {
                            br.ReadSingle();
                        };
                        break; 
                    // A float takes 4 bytes. PopulateSTAMM leaves floats out because their type
                    // name is Single.
                    case { } t when t == typeof(float):
                        pi.SetValue(obj, br.ReadSingle());
                        break;
                    
                    // The cutting head is stored as text, and dots become "Point" so the string
                    // can match an enum member name; for example, "2.0" turns into "2Point0".
                    // Enum.Parse throws ArgumentException when no member matches.
                    case { } t when t == typeof(TrumpfLaserDBData.ECuttingHead):
                        var chd = new CuttingHeadData();
                        chd.NozzleType = (TrumpfLaserDBData.ECuttingHead)Enum.Parse(typeof(TrumpfLaserDBData.ECuttingHead), br.ReadString().Replace(".", "Point"));
                        // The parsed value is stored in a new CuttingHeadData that is assigned to
                        // this LTTData's own CuttingHeadData property, not to obj.
                        CuttingHeadData = chd;
                        break;
                    
                    // Each section case follows the same pattern: create the section on this
                    // LTTData, then recurse so its properties are read next. The section's bytes
                    // therefore sit inline at the point where the section property falls in the
                    // parent's property order.
                    case { } t when t == typeof(General):
                        General = new General();
                        Populate(br, General);
                        break;
                    
                    case { } t when t == typeof(GeneralCut):
                        GeneralCut = new GeneralCut();
                        Populate(br, GeneralCut);
                        break; 
                    
                    case { } t when t == typeof(CuttingLargeContour):
                        CuttingLargeContour = new CuttingLargeContour();
                        Populate(br, CuttingLargeContour);
                        break;
                    
                    case { } t when t == typeof(LaserPowerCtrl):
                        LaserPowerCtrl = new LaserPowerCtrl();
                        Populate(br, LaserPowerCtrl);
                        break;
                    
                    case { } t when t == typeof(CuttingMediumContour):
                        CuttingMediumContour = new CuttingMediumContour();
                        Populate(br, CuttingMediumContour);
                        break;
                    
                    case { } t when t == typeof(CuttingSmallContour):
                        CuttingSmallContour = new CuttingSmallContour();
                        Populate(br, CuttingSmallContour);
                        break;
                    
                    // Once PierceNormal has been read, its values are copied into PierceInfo as
                    // floats under fixed parameter keys.
                    case { } t when t == typeof(PierceNormal):
                        PierceNormal = new PierceNormal();
                        Populate(br, PierceNormal);
                    
                        // The lt2 keys ending in _pcs_schnell take the plain values. Each lt_ key
                        // pair takes the WithOutSensor value for the bare key and the WithSensor
                        // value for the _pcs key. Enum-typed values go through Convert.ToSingle as
                        // their numeric value.
                        PierceNormal.PierceInfo.Add("lt2_einst_nor_zeit_pcs_schnell",               Convert.ToSingle(PierceNormal.PiercingTime));
                        PierceNormal.PierceInfo.Add("lt2_einst_nor_duesenabst_pcs_schnell",         Convert.ToSingle(PierceNormal.NozzleDistance));
                        PierceNormal.PierceInfo.Add("lt2_einst_nor_ausblaszeit_pcs_schnell",        Convert.ToSingle(PierceNormal.BlowoutTimeAfterPierce));
                        PierceNormal.PierceInfo.Add("lt2_einst_nor_gasdruck_pcs_schnell",           Convert.ToSingle(PierceNormal.GasPressure));
                        PierceNormal.PierceInfo.Add("lt2_einst_nor_gasart_pcs_schnell",             Convert.ToSingle(PierceNormal.GasType));
                        PierceNormal.PierceInfo.Add("lt2_einst_nor_oel_sprueh_pcs_schnell",         Convert.ToSingle(PierceNormal.OilSpray));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_duesenabst",                      Convert.ToSingle(PierceNormal.WithOutSensorNozzleDistance));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_duesenabst_pcs",                  Convert.ToSingle(PierceNormal.WithSensorNozzleDistance));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_gasdruck",                        Convert.ToSingle(PierceNormal.WithOutSensorGasPressure));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_gasdruck_pcs",                    Convert.ToSingle(PierceNormal.WithSensorGasPressure));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_zeit",                            Convert.ToSingle(PierceNormal.WithOutSensorPiercingTime));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_zeit_pcs",                        Convert.ToSingle(PierceNormal.WithSensorPiercingTime));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_ausblaszeit",                     Convert.ToSingle(PierceNormal.WithOutSensorBlowoutTimeAfterPierce));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_ausblaszeit_pcs",                 Convert.ToSingle(PierceNormal.WithSensorBlowoutTimeAfterPierce));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_oel_sprueh",                      Convert.ToSingle(PierceNormal.WithOutSensorOilSpray));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_oel_sprueh_pcs",                  Convert.ToSingle(PierceNormal.WithSensorOilSpray));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_gasart",                          Convert.ToSingle(PierceNormal.WithOutSensorGasType));
                        PierceNormal.PierceInfo.Add("lt_einst_nor_gasart_pcs",                      Convert.ToSingle(PierceNormal.WithSensorGasType));
                        break;
                    
                    
                    // PierceGentle is read like the other sections, but its values go into
                    // PierceNormal.PierceInfo.
                    case { } t when t == typeof(PierceGentle):
                        PierceGentle = new PierceGentle();
                        Populate(br, PierceGentle);
                        
                        // PierceNormal must already have been read at this point, because these
                        // entries are added to its PierceInfo. If the PierceNormal property came
                        // later in the property order, PierceNormal would still be null and this
                        // would throw NullReferenceException.
                        PierceNormal.PierceInfo.Add("lt_einst_san_zeit_pcs",                        Convert.ToSingle(PierceGentle.PiercingTime));
                        PierceNormal.PierceInfo.Add("lt_einst_san_duesenabst_pcs",                  Convert.ToSingle(PierceGentle.NozzleDistance));
                        PierceNormal.PierceInfo.Add("lt_einst_san_ausblaszeit_pcs",                 Convert.ToSingle(PierceGentle.BlowoutTimeAfterPierce));
                        
                        // Here the _pcs keys take PierceGentle's plain properties, not WithSensor
                        // ones. Unlike the normal case, there are no lt2 entries.
                        PierceNormal.PierceInfo.Add("lt_einst_san_gasdruck_pcs",                    Convert.ToSingle(PierceGentle.GasPressure));
                        PierceNormal.PierceInfo.Add("lt_einst_san_gasart_pcs",                      Convert.ToSingle(PierceGentle.GasType));
                        PierceNormal.PierceInfo.Add("lt_einst_san_oel_sprueh_pcs",                  Convert.ToSingle(PierceGentle.OilSpray));
                        PierceNormal.PierceInfo.Add("lt_einst_san_duesenabst",                      Convert.ToSingle(PierceGentle.WithOutSensorNozzleDistance));
                        
                        // The bare san keys take the WithOutSensor values, matching the pattern
                        // used for the normal pierce keys.
                        PierceNormal.PierceInfo.Add("lt_einst_san_gasdruck",                        Convert.ToSingle(PierceGentle.WithOutSensorGasPressure));

                        PierceNormal.PierceInfo.Add("lt_einst_san_zeit",                            Convert.ToSingle(PierceGentle.WithOutSensorPiercingTime)); 
                        PierceNormal.PierceInfo.Add("lt_einst_san_ausblaszeit",                     Convert.ToSingle(PierceGentle.WithOutSensorBlowoutTimeAfterPierce));
                        PierceNormal.PierceInfo.Add("lt_einst_san_oel_sprueh",                      Convert.ToSingle(PierceGentle.WithOutSensorOilSpray));
                        PierceNormal.PierceInfo.Add("lt_einst_san_gasart",                          Convert.ToSingle(PierceGentle.WithOutSensorGasType));
                        break;
                    
                    // The remaining sections are read with no extra copying into PierceInfo.
                    case { } t when t == typeof(PierceGentleLevel2):
                        PierceGentleLevel2 = new PierceGentleLevel2();
                        Populate(br, PierceGentleLevel2);
                        break;
                    
                    case { } t when t == typeof(PierceGentleLevel3):
                        PierceGentleLevel3 = new PierceGentleLevel3();
                        Populate(br, PierceGentleLevel3);
                        break;
                    
                    case { } t when t == typeof(PierceWidening): 
                        PierceWidening = new PierceWidening();
                        Populate(br, PierceWidening);
                        break;
                    
                    case { } t when t == typeof(Vaporize):
                        Vaporize = new Vaporize();
                        Populate(br, Vaporize);
                        break;
                    
                    case { } t when t == typeof(Marking):
                        Marking = new Marking();
                        Populate(br, Marking);
                        break;
                    
                    case { } t when t == typeof(DotMarking):
                        DotMarking = new DotMarking();
                        Populate(br, DotMarking);
                        break;
                    
                    case { } t when t == typeof(CuttingHeadData):
                        CuttingHeadData = new CuttingHeadData();
                        Populate(br, CuttingHeadData);
                        break;
                    // Any other property type, such as the List behind STAMMData, reads no bytes
                    // and keeps its current value.
                    default:    
                        break;
                }
            }
        }

        /// <summary>
        /// Flattens the populated object tree into STAMMData. It must run after Populate has set
        /// every section, because GetType is called on each entry of allObj and a null section
        /// throws NullReferenceException.
        /// </summary>
        public void PopulateSTAMM(PropertyInfo pi = null) {
            // this comes first, so rows for HeadType and LaserType precede all section rows. After
            // that the sections follow in the order listed, each in reflection property order.
            var allObj = new List<object> { this, General, GeneralCut, CuttingLargeContour, LaserPowerCtrl, CuttingMediumContour, CuttingSmallContour, PierceNormal, PierceGentle, PierceGentleLevel2, PierceGentleLevel3, PierceWidening, Vaporize, Marking, DotMarking, CuttingHeadData };

            foreach (var obj in allObj) {
                // Work with properties, skip non-primitives
                foreach (var propInfo in obj.GetType().GetProperties()) {
                    // Filters by type name. For example, General.Thickness (Double, id 6002)
                    // passes and becomes STAMM 110. GeneralCut.ReducedGasType (EGasType, id 6104)
                    // is dropped, even though 6104 maps to 230.
                    if (!mPrimitives.Contains(propInfo.PropertyType.Name)) continue;

                    // Properties without LTTPFieldId, such as General.PageName, produce no row.
                    var attr = propInfo.GetCustomAttribute<LTTPFieldIdAttribute>();
                    // StrID is converted to short to match the dictionary keys, and
                    // Convert.ToInt16 throws if StrID is not a valid short. An id missing from
                    // mSTAMMIds is passed over with no row. For example, HeadType 2330 yields
                    // STAMM 2330 with its integer as text.
                    if (attr != null && mSTAMMIds.TryGetValue(Convert.ToInt16(attr.StrID), out var stammId)) {
                        // The value is stored as invariant text, so 1.5 stays "1.5" under any culture.
                        STAMMData.Add(new Tuple<short, string>(stammId, Convert.ToString(propInfo.GetValue(obj), System.Globalization.CultureInfo.InvariantCulture)));
                    }
                }
            }

            return;
        }
    }

    /// <summary>
    /// One section of the laser table. Populate reads its int fields as 4 bytes, its doubles as 8
    /// bytes and its strings as length-prefixed text, in reflection order. PopulateSTAMM turns each
    /// mapped field id into a STAMM row.
    /// </summary>
    public class General {
        [LTTPFieldId(6000)]                                                             public int          LDMId              { get; set; }
        /// <summary>
        /// LaserPower's field id 6001 maps to STAMM 90, and Material's id 100 maps to 100.
        /// </summary>
        [LTTPFieldId(6001)][Power]                              [LTTParamId(90)    ] public int          LaserPower         { get; set; }
        [LTTPFieldId(100)]                                      [LTTParamId(100)   ] public string       Material           { get; set; }
        /// <summary>
        /// Thickness is read as an 8-byte double, and its id 6002 maps to STAMM 110, so 9999 is
        /// emitted as the text "9999".
        /// </summary>
        [LTTPFieldId(6002)][Length]                             [LTTParamId(110)   ][Range(0, 9999)] public double Thickness {get; set;} // SPECIAL: PG sometimes sets this to 9999 (E.g.: STAMM second material 014371)
        /// <summary>
        /// Neither Populate nor PopulateSTAMM checks the Skip attribute. Lens is still read unless
        /// its name is in SkipProps, and as a Double with id 6003 it yields STAMM 120.
        /// </summary>
        [LTTPFieldId(6003)]                                     [LTTParamId(120)   ][Skip]  public double Lens { get; set; }
        /// <summary>
        /// Both purge times are doubles, and their ids 6005 and 6006 map to STAMM 150 and 160.
        /// </summary>
        [LTTPFieldId(6005)][TimeInS]                            [LTTParamId(150)   ][Range(0, 10000)] public double GasPurgeBeforePierce {get;set;}
        [LTTPFieldId(6006)][TimeInS]                            [LTTParamId(160)   ][Range(0, 10000)] public double GasPurgeBeforeCut {get;set;}
        /// <summary>
        /// TrumpfFlag's id 6007 maps to STAMM 1100. ProcType's id 2670 and ProcOptions' id 2680 map
        /// to themselves.
        /// </summary>
        [LTTPFieldId(6007)]                                     [LTTParamId(1100)  ] public int          TrumpfFlag         { get; set; }
        [LTTPFieldId(2670)]                                     [LTTParamId(2670)  ] public int          ProcType           { get; set; }
        [LTTPFieldId(2680)]                                     [LTTParamId(2680)  ] public int          ProcOptions        { get; set; }
        
        /// <summary>
        /// PageName has no attributes. Populate still reads a length-prefixed string for it at this
        /// position unless its name is in SkipProps, but PopulateSTAMM ignores it because it has no
        /// LTTPFieldId.
        /// </summary>
        public string PageName { get; set; }
        
        /// <summary>
        /// Film and SurfaceTreatment come after PageName in the class. Their ids 2650 and 2660 map
        /// to themselves.
        /// </summary>
        [LTTPFieldId(2650)]                                     [LTTParamId(2650)  ] public int          Film               { get; set; }
        [LTTPFieldId(2660)]                                     [LTTParamId(2660)  ] public int          SurfaceTreatment   { get; set; }
        /// <summary>
        /// GenCharCurve's id 6004 maps to STAMM 140. It is declared last among the mapped fields,
        /// so its bytes follow Film, SurfaceTreatment and PageName in the stream, whatever its id.
        /// </summary>
        [LTTPFieldId(6004)]                                     [LTTParamId(140)   ] public int          GenCharCurve       { get; set; } // EKM: DatLseGenCharCurve : CurveNr for generator characteristics (integer)
        
        /// <summary>
        /// Like PageName, RuleName is read as a string by Populate but never emitted to STAMM.
        /// </summary>
        public string RuleName { get; set; }
    }

    /// <summary>
    /// Cut section whose gas types are enums read as Int32 and whose accelerations carry
    /// initializer defaults. Those defaults survive only when a property is skipped by name or for
    /// an older version, since Populate overwrites every property it reads.
    /// </summary>
    public class GeneralCut {
        /// <summary>
        /// GasType is an EGasType, so PopulateSTAMM drops it even though 6103 maps to 220. The same
        /// holds for ReducedGasType with 6104.
        /// </summary>
        [LTTPFieldId(6103)]                                     [LTTParamId(220)   ] public TrumpfLaserDBData.EGasType GasType { get; set; }
        [LTTPFieldId(6102)][TimeInS]                            [LTTParamId(200)   ][Range(0, 1000)] public double CornerCoolingTime { get; set; }
        [LTTPFieldId(6104)]                                     [LTTParamId(230)   ] public TrumpfLaserDBData.EGasType ReducedGasType { get; set; }
        /// <summary>
        /// The defaults 2.0, 7.0, 5.0 and 2.0 apply to a fresh GeneralCut. The four acceleration
        /// ids map to STAMM 190, 1160, 2060 and 180 respectively.
        /// </summary>
        [LTTPFieldId(6101)][AccDec]                             [LTTParamId(190)   ][Range(0.1, 1000)] public double CutAcceleration          { get; set; } = 2.0;
        [LTTPFieldId(6105)][AccDec]                             [LTTParamId(1160)  ][Range(0.1, 1000)] public double HighAcceleration        { get; set; } = 7.0;
        [LTTPFieldId(6106)][AccDec]                             [LTTParamId(2060)  ][Range(0.1, 1000)] public double SpecialProcessingAcceleration { get; set; } = 5.0;
        [LTTPFieldId(6100)][AccDec]                             [LTTParamId(180)   ][Range(0.1, 1000)] public double ReducedCutAcceleration  { get; set; } = 2.0;
    }
}
