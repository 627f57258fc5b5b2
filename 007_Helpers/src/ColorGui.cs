/*
 * Maps integer indices to colors for visualizations and converts between WPF colors, packed
 * 0xAARRGGBB values and raw pixel bytes. ColorUtil's static constructor copies three built-in ramp
 * tables and builds HEATMAP from a default ColorGradient, so every ramp lookup reads shared static
 * arrays. ColorGradient keeps a list of positioned ColorPoint entries, interpolates between
 * neighbours and caches the result in CustomHeatmap, which is rebuilt only by its constructors,
 * the MaxColorCount setter and SetMaxColorPosition. ColorUtil also picks random named colors, and
 * CalculateFPS counts calls per second and publishes the count through property-change events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using VisuPress;
using VisuPress.Logging;


using Color = System.Windows.Media.Color;

namespace Helpers
{


    /// <summary>
    /// Static lookups over fixed-size color ramps, where index 0 or below means opaque white and
    /// larger indices run along the ramp, plus conversions between WPF Color, packed uint and byte
    /// arrays.
    /// </summary>
    public static class ColorUtil
    {

        #region colorRamps ==========================================================

        #region colorRampDefination ==========================================================
        /// <summary>
        /// Each entry is one packed 0xAARRGGBB color, and the array position is the ramp index. The
        /// static constructor copies this table into THERMAL, and lookups read only that copy.
        /// </summary>
        static uint[] uTHERMAL = new uint[]
        {
            0, 167772262, 336396403, 504430711, 672727155, 857605496, 1025311865, 1193542778, 1361445755
            ,1529480062, 1714226559, 1882326399, 2050229378, 2218264197, 2386232710, 2571044231, 2739013001, 2906982028
            ,3075081868, 3243050383, 3427796369, 3595765395, 3763734164, 3931768213, 4099736983, 4284614554, 4284745369
            ,4284876441, 4285007513, 4285138585, 4285334937, 4285466009, 4285597081, 4285728153, 4285924505, 4286055577
            ,4286186649, 4286317721, 4286514073, 4286645145, 4286776217, 4286907289, 4287103641, 4287234713, 4287365785
            ,4287496857, 4287693209, 4287824281, 4287955353, 4288086425, 4288283033, 4288348568, 4288414103, 4288545431
            ,4288610966, 4288742293, 4288807829, 4288938900, 4289004691, 4289135763, 4289201554, 4289332625, 4289398161
            ,4289529488, 4289595024, 4289726351, 4289791886, 4289922958, 4289988749, 4290119820, 4290185612, 4290316683
            ,4290382218, 4290513546, 4290579081, 4290710409, 4290776198, 4290841987, 4290907777, 4290973822, 4291039612
            ,4291105401, 4291171447, 4291237236, 4291303026, 4291369071, 4291434861, 4291500650, 4291566696, 4291632485
            ,4291698275, 4291764320, 4291830110, 4291895899, 4291961945, 4292027734, 4292093524, 4292159569, 4292225359
            ,4292291148, 4292422730, 4292422983, 4292489029, 4292489282, 4292555328, 4292621118, 4292621627, 4292687417
            ,4292753462, 4292753972, 4292819762, 4292885807, 4292886061, 4292952106, 4292952360, 4293018406, 4293084195
            ,4293084705, 4293150750, 4293216540, 4293217050, 4293282839, 4293348885, 4293349138, 4293415184, 4293481230
            ,4293481485, 4293481996, 4293547788, 4293548299, 4293614091, 4293614602, 4293614858, 4293680905, 4293681416
            ,4293747208, 4293747719, 4293747975, 4293814022, 4293814278, 4293880325, 4293880581, 4293881092, 4293947139
            ,4293947395, 4294013442, 4294013698, 4294014209, 4294080001, 4294080512, 4294146560, 4294146816, 4294147328
            ,4294213376, 4294213632, 4294214144, 4294280192, 4294280704, 4294280960, 4294347008, 4294347520, 4294347776
            ,4294413824, 4294414336, 4294480384, 4294480640, 4294481152, 4294547200, 4294547456, 4294547968, 4294614016
            ,4294614528, 4294614784, 4294680832, 4294681344, 4294747392, 4294747648, 4294747904, 4294748416, 4294748672
            ,4294749184, 4294749440, 4294749952, 4294750208, 4294750464, 4294750976, 4294751232, 4294751744, 4294752000
            ,4294752512, 4294752768, 4294753280, 4294753536, 4294753792, 4294754304, 4294754560, 4294755072, 4294755328
            ,4294755840, 4294756096, 4294756608, 4294756869, 4294757130, 4294757391, 4294757652, 4294757913, 4294758174
            ,4294758435, 4294758696, 4294758957, 4294759219, 4294759480, 4294759741, 4294760258, 4294760519, 4294760780
            ,4294761041, 4294826838, 4294827099, 4294827360, 4294827622, 4294827883, 4294828144, 4294828405, 4294828666
            ,4294829183, 4294829444, 4294829705, 4294829966, 4294830227, 4294830489, 4294830750, 4294831011, 4294831272
            ,4294897069, 4294897330, 4294897591, 4294897852, 4294898369, 4294898630, 4294898892, 4294899153, 4294899414
            ,4294899675, 4294899936, 4294900197, 4294900458, 4294900719, 4294900980, 4294901241, 0xffffffff, 0xffffffff
            ,0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
        };

        static uint[] uRAINBOW = new uint[]
        {
            0, 167772415, 335544575, 503316726, 671088889, 855638261, 1023410423, 1191182584, 1358954741
            ,1526726902, 1711276277, 1879048438, 2046820599, 2214592757, 2382364918, 2566914293, 2734686453, 2902458614
            ,3070230773, 3238002934, 3422552309, 3590324469, 3758096630, 3925868788, 4093640949, 4278190326, 4278191862
            ,4278193398, 4278195190, 4278196726, 4278198518, 4278200054, 4278201590, 4278203382, 4278204918, 4278206710
            ,4278208246, 4278209782, 4278211574, 4278213110, 4278214902, 4278216438, 4278217974, 4278219766, 4278221302
            ,4278223094, 4278224630, 4278226166, 4278227958, 4278229494, 4278296822, 4278232053, 4278232821, 4278233588
            ,4278234356, 4278235124, 4278235891, 4278236659, 4278237426, 4278238194, 4278238962, 4278239729, 4278240497
            ,4278241264, 4278242032, 4278242800, 4278243567, 4278244335, 4278245102, 4278245870, 4278246638, 4278247405
            ,4278248173, 4278248940, 4278249708, 4278250732, 4278250722, 4278250969, 4278251215, 4278251462, 4278251452
            ,4278251699, 4278251945, 4278252192, 4278252183, 4278252429, 4278252676, 4278252922, 4278252913, 4278253159
            ,4278253406, 4278253652, 4278253643, 4278253890, 4278254136, 4278254383, 4278254373, 4278254620, 4278254866
            ,4278255113, 4278255360, 4278910720, 4279566080, 4280221440, 4280876800, 4281597696, 4282253056, 4282908416
            ,4283563776, 4284219136, 4284940032, 4285595392, 4286250752, 4286906112, 4287561472, 4288282368, 4288937728
            ,4289593088, 4290248448, 4290903808, 4291624704, 4292280064, 4292935424, 4293590784, 4294246144, 4294967040
            ,4294900736, 4294834432, 4294768384, 4294702080, 4294636032, 4294569728, 4294503680, 4294437376, 4294371328
            ,4294305024, 4294238976, 4294172672, 4294106624, 4294040320, 4293974272, 4293907968, 4293841920, 4293775616
            ,4293709568, 4293643264, 4293577216, 4293510912, 4293444864, 4293378560, 4293378048, 4293377536, 4293442560
            ,4293507584, 4293572608, 4293637632, 4293702656, 4293767680, 4293832704, 4293897728, 4293962752, 4294027776
            ,4294092800, 4294158080, 4294223104, 4294288128, 4294353152, 4294418176, 4294483200, 4294548224, 4294613248
            ,4294678272, 4294743296, 4294808320, 4294873344, 4294938624, 4294937088, 4294935552, 4294934016, 4294932480
            ,4294931200, 4294929664, 4294928128, 4294926592, 4294925312, 4294923776, 4294922240, 4294920704, 4294919424
            ,4294917888, 4294916352, 4294914816, 4294913536, 4294912000, 4294910464, 4294908928, 4294907648, 4294906112
            ,4294904576, 4294903040, 4294901760, 4294903045, 4294904330, 4294905615, 4294906900, 4294908185, 4294909470
            ,4294910755, 4294912040, 4294913325, 4294914867, 4294916152, 4294917437, 4294918722, 4294920007, 4294921292
            ,4294922577, 4294923862, 4294925147, 4294926432, 4294927974, 4294929259, 4294930544, 4294931829, 4294933114
            ,4294934399, 4294935684, 4294936969, 4294938254, 4294939539, 4294941081, 4294942366, 4294943651, 4294944936
            ,4294946221, 4294947506, 4294948791, 4294950076, 4294951361, 4294952646, 4294954188, 4294955473, 4294956758
            ,4294958043, 4294959328, 4294960613, 4294961898, 4294963183, 4294964468, 4294965753, 0xffffffff, 0xffffffff
            ,0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
        };

        /// <summary>
        /// Ends in a long run of identical entries, so GetIndexInRamp on that value returns the
        /// first of them, not the last index.
        /// </summary>
        static uint[] uRED_WHITE_BLUE = new uint[]
        {
            0, 50331903, 100663551, 167772415, 218104063, 285212927, 335544575, 385876223, 452985077
            ,503316726, 570425591, 620757240, 671088889, 738197753, 788529401, 855638266, 905969914, 956301562
            ,1023410427, 1073742071, 1140850935, 1191182584, 1241514232, 1308623096, 1358954744, 1426063609, 1476395257
            ,1526726905, 1593835770, 1644167418, 1711276282, 1761607930, 1811939578, 1879048440, 1929380090, 1996488954
            ,2046820603, 2097152251, 2164261113, 2214592761, 2281701625, 2332033273, 2382364923, 2449473787, 2499805436
            ,2566914298, 2617245946, 2667577594, 2734686458, 2785018106, 2852126972, 2902458620, 2952790267, 3019899132
            ,3070230780, 3137339644, 3187671292, 3238002939, 3305111803, 3355443452, 3422552316, 3472883964, 3523215612
            ,3590324477, 3640656124, 3707764988, 3758096636, 3808428285, 3875537149, 3925868797, 3992977662, 4043309309
            ,4093640957, 4160749822, 4211081470, 4278190335, 4278386939, 4278583544, 4278845684, 4279042289, 4279304430
            ,4279501034, 4279697639, 4279959779, 4280156384, 4280418525, 4280615129, 4280811734, 4281073874, 4281270479
            ,4281532620, 4281729224, 4281925829, 4282187969, 4282384574, 4282646715, 4282843319, 4283039924, 4283302064
            ,4283498669, 4283760810, 4283957414, 4284154019, 4284416159, 4284612764, 4284874905, 4285071509, 4285268114
            ,4285530254, 4285726859, 4285989000, 4286185604, 4286382209, 4286644349, 4286840954, 4287103095, 4287299699
            ,4287496304, 4287758444, 4287955049, 4288217190, 4288413794, 4288610399, 4288872539, 4289069144, 4289331285
            ,4289527889, 4289724494, 4289986634, 4290183239, 4290445380, 4290641984, 4290838589, 4291100729, 4291297334
            ,4291559475, 4291756079, 4291952684, 4292214824, 4292411429, 4292673570, 4292870174, 4293066779, 4293328919
            ,4293525524, 4293787665, 4293984269, 4294180874, 4294443014, 4294639619, 4294901760, 4294902531, 4294903302
            ,4294904330, 4294905101, 4294906129, 4294906900, 4294907671, 4294908699, 4294909470, 4294910498, 4294911269
            ,4294912040, 4294913068, 4294913839, 4294914867, 4294915638, 4294916409, 4294917437, 4294918208, 4294919236
            ,4294920007, 4294920778, 4294921806, 4294922577, 4294923605, 4294924376, 4294925147, 4294926175, 4294926946
            ,4294927974, 4294928745, 4294929516, 4294930544, 4294931315, 4294932343, 4294933114, 4294933885, 4294934913
            ,4294935684, 4294936712, 4294937483, 4294938254, 4294939282, 4294940053, 4294941081, 4294941852, 4294942623
            ,4294943651, 4294944422, 4294945450, 4294946221, 4294946992, 4294948020, 4294948791, 4294949819, 4294950590
            ,4294951361, 4294952389, 4294953160, 4294954188, 4294954959, 4294955730, 4294956758, 4294957529, 4294958557
            ,4294959328, 4294960099, 4294961127, 4294961898, 4294962926, 4294963697, 4294964468, 4294965496, 4294966267
            ,0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
            ,0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
            ,0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
            ,0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
        };

        static uint[] uHEATMAP = new uint[]
        {
            0, 167772415, 335544575, 503316726, 671088889, 855638261, 1023410423, 1191182584, 1358954741
            ,1526726902, 1711276277, 1879048438, 2046820599, 2214592757, 2382364918, 2566914293, 2734686453, 2902458614
            ,3070230773, 3238002934, 3422552309, 3590324469, 3758096630, 3925868788, 4093640949, 4278190326, 4278191862
            ,4278193398, 4278195190, 4278196726, 4278198518, 4278200054, 4278201590, 4278203382, 4278204918, 4278206710
            ,4278208246, 4278209782, 4278211574, 4278213110, 4278214902, 4278216438, 4278217974, 4278219766, 4278221302
            ,4278223094, 4278224630, 4278226166, 4278227958, 4278229494, 4278296822, 4278232053, 4278232821, 4278233588
            ,4278234356, 4278235124, 4278235891, 4278236659, 4278237426, 4278238194, 4278238962, 4278239729, 4278240497
            ,4278241264, 4278242032, 4278242800, 4278243567, 4278244335, 4278245102, 4278245870, 4278246638, 4278247405
            ,4278248173, 4278248940, 4278249708, 4278250732, 4278250722, 4278250969, 4278251215, 4278251462, 4278251452
            ,4278251699, 4278251945, 4278252192, 4278252183, 4278252429, 4278252676, 4278252922, 4278252913, 4278253159
            ,4278253406, 4278253652, 4278253643, 4278253890, 4278254136, 4278254383, 4278254373, 4278254620, 4278254866
            ,4278255113, 4278255360, 4278910720, 4279566080, 4280221440, 4280876800, 4281597696, 4282253056, 4282908416
            ,4283563776, 4284219136, 4284940032, 4285595392, 4286250752, 4286906112, 4287561472, 4288282368, 4288937728
            ,4289593088, 4290248448, 4290903808, 4291624704, 4292280064, 4292935424, 4293590784, 4294246144, 4294967040
            ,4294900736, 4294834432, 4294768384, 4294702080, 4294636032, 4294569728, 4294503680, 4294437376, 4294371328
            ,4294305024, 4294238976, 4294172672, 4294106624, 4294040320, 4293974272, 4293907968, 4293841920, 4293775616
            ,4293709568, 4293643264, 4293577216, 4293510912, 4293444864, 4293378560, 4293378048, 4293377536, 4293442560
            ,4293507584, 4293572608, 4293637632, 4293702656, 4293767680, 4293832704, 4293897728, 4293962752, 4294027776
            ,4294092800, 4294158080, 4294223104, 4294288128, 4294353152, 4294418176, 4294483200, 4294548224, 4294613248
            ,4294678272, 4294743296, 4294808320, 4294873344, 4294938624, 4294937088, 4294935552, 4294934016, 4294932480
            ,4294931200, 4294929664, 4294928128, 4294926592, 4294925312, 4294923776, 4294922240, 4294920704, 4294919424
            ,4294917888, 4294916352, 4294914816, 4294913536, 4294912000, 4294910464, 4294908928, 4294907648, 4294906112
            ,4294904576, 4294903040, 4294901760, 4294903045, 4294904330, 4294905615, 4294906900, 4294908185, 4294909470
            ,4294910755, 4294912040, 4294913325, 4294914867, 4294916152, 4294917437, 4294918722, 4294920007, 4294921292
            ,4294922577, 4294923862, 4294925147, 4294926432, 4294927974, 4294929259, 4294930544, 4294931829, 4294933114
            ,4294934399, 4294935684, 4294936969, 4294938254, 4294939539, 4294941081, 4294942366, 4294943651, 4294944936
            ,4294946221, 4294947506, 4294948791, 4294950076, 4294951361, 4294952646, 4294954188, 4294955473, 4294956758
            ,4294958043, 4294959328, 4294960613, 4294961898, 4294963183, 4294964468, 4294965753, 0xffffffff, 0xffffffff
            ,0xffffffff, 0xffffffff, 0xffffffff, 0xffffffff
        };
        #endregion

        /// <summary>
        /// Working ramps filled once by the static constructor. GetColorRampArray returns these
        /// references themselves, so a caller that writes into a returned array changes the colors
        /// every later lookup sees.
        /// </summary>
        static uint[] THERMAL = null;
        static uint[] RAINBOW = null;
        static uint[] RED_WHITE_BLUE = null;
        /// <summary>
        /// Filled from a default ColorGradient, so it holds MaxColorCount entries (65536 by
        /// default) and is indexed without the length clamp the other ramps use.
        /// </summary>
        static uint[] HEATMAP = null;

        /// <summary>
        /// Upper bound for ramp indices. Lookups clamp anything at or above it to 65535.
        /// </summary>
        public static readonly int MaxColor = 65536;


        /// <summary>
        /// Runs once before the first use of ColorUtil. HEATMAP depends on ColorGradient, which
        /// itself calls ColorUtil.ToArgb while building its ramp.
        /// </summary>
        static ColorUtil()
        {
            // convertColorRamp gives each working ramp its own array, separate from the source
            // table.
            THERMAL = convertColorRamp(uTHERMAL);
            RAINBOW = convertColorRamp(uRAINBOW);
            RED_WHITE_BLUE = convertColorRamp(uRED_WHITE_BLUE);

            ColorGradient heat = new ColorGradient();
            HEATMAP = heat.CustomHeatmap;

            // Built up front so GetRandomColors normally skips the rebuild branch.
            WPFColorList = CreateWPFColorList();
        }

        /// <summary>
        /// Opaque and named colors from System.Drawing.KnownColor, converted to WPF colors and used
        /// as the pool for GetRandomColors.
        /// </summary>
        static List<Color> WPFColorList = null;
        static private List<Color> CreateWPFColorList()
        {
            // Drops entries whose IsSystemColor flag is set, since those are UI theme colors
            // rather than fixed named colors.
            List<KnownColor> allColorValues = Enum.GetValues(typeof(KnownColor)).Cast<KnownColor>().Where(clr => !System.Drawing.Color.FromKnownColor(clr).IsSystemColor).ToList();

            return allColorValues.Select(it =>
            {
                System.Drawing.Color c = System.Drawing.Color.FromKnownColor(it);
                return Color.FromArgb(c.A, c.R, c.G, c.B);
            }).ToList();
        }

        /// <summary>
        /// Draws with replacement from the named-color pool, so the same color can appear more than
        /// once. Returns null instead of a list when the request is at least as large as the pool,
        /// and an empty list for zero or a negative count.
        /// </summary>
        static public List<Color> GetRandomColors(int randomColorCount)
        {
            List<Color> colors = new List<Color>();
            // get new random colors
            Random rnd = new Random(System.DateTime.Now.Ticks.GetHashCode());

            // Rebuilds the pool if it was never filled or came out empty, so size below is the
            // real pool count.
            if (WPFColorList == null || WPFColorList.Count == 0)
            {
                WPFColorList = CreateWPFColorList();
            }
            int size = WPFColorList.Count();

            // no more colors available
            if (randomColorCount >= size) return null;

            for (int i = 0; i < randomColorCount; i++)
            {
                // Random.Next upper bound is exclusive, so any index from 0 to size - 1 can be
                // chosen.
                Color randomColor = WPFColorList[rnd.Next(0, size)];
                colors.Add(randomColor);
            }

            return colors;
        }


        /// <summary>
        /// Gets a color array in specified colorRamp.
        /// </summary>
        /// <param name="cr">colorRamp</param>
        /// <returns>color array</returns>
        static public uint[] GetColorRampArray(ColorRamp cr)
        {
            // Hands back the shared static array, not a copy. An unknown enum value yields null.
            switch (cr)
            {
                case ColorRamp.RAINBOW:
                    return RAINBOW;
                case ColorRamp.RED_WHITE_BLUE:
                    return RED_WHITE_BLUE;
                case ColorRamp.THERMAL:
                    return THERMAL;
                case ColorRamp.HEATMAP:
                    return HEATMAP;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns a color in specified colorRamp
        /// </summary>
        /// <param name="index">index in color ramp</param>
        /// <param name="cr">colorRamp</param>
        /// <returns>Color</returns>
        static public Color GetColorInRamp(int index, ColorRamp cr)
        {
            // Stays 0 for an enum value not in the switch, and FromInt(0) then gives fully
            // transparent black.
            uint uiColor = 0;
            // Clamping happens before the white check, so 70000 becomes 65535, and 0 or any
            // negative index becomes white.
            if (index >= MaxColor)
                index = MaxColor - 1;
            if (index <= 0)
                return Colors.White;

            switch (cr)
            {
                case ColorRamp.RAINBOW:
                    // The fixed tables are shorter than MaxColor, so indices past their end all
                    // map to the last entry. For example, index 65535 on RAINBOW reads its final
                    // opaque white.
                    uiColor = RAINBOW[Math.Min(index, RAINBOW.Length - 1)];
                    break;
                case ColorRamp.RED_WHITE_BLUE:
                    uiColor = RED_WHITE_BLUE[Math.Min(index, RED_WHITE_BLUE.Length - 1)];
                    break;
                case ColorRamp.THERMAL:
                    uiColor = THERMAL[Math.Min(index, THERMAL.Length - 1)];
                    break;
                case ColorRamp.HEATMAP:
                    // No length clamp here, so this relies on HEATMAP holding at least 65536
                    // entries, which the default ColorGradient produces.
                    uiColor = HEATMAP[index];
                    break;
            }

            return FromInt(uiColor);
        }

        /// <summary>
        /// Returns the first position holding exactly this packed value, or -1 if none does.
        /// Array.FindIndex throws ArgumentNullException when the ramp lookup returns null for an
        /// unknown enum value.
        /// </summary>
        static public int GetIndexInRamp(uint color, ColorRamp colorRamp)
        {
            uint[] colRamp = GetColorRampArray(colorRamp);

            return Array.FindIndex(colRamp, (x) => x == color);
        }

        /// <summary>
        /// Same index rules as GetColorInRamp, but returns the four bytes of the packed value
        /// instead of a Color.
        /// </summary>
        static public byte[] GetColorByteArrayInRamp(int index, ColorRamp cr)
        {
            uint uiColor = 0;
            if (index >= MaxColor)
                index = MaxColor - 1;
            // White as four 255 bytes, which reads the same in any byte order.
            if (index <= 0)
                return new byte[] { 255, 255, 255, 255 };

            try
            {
                switch (cr)
                {
                    case ColorRamp.RAINBOW:
                        uiColor = RAINBOW[Math.Min(index, RAINBOW.Length - 1)];
                        break;
                    case ColorRamp.RED_WHITE_BLUE:
                        uiColor = RED_WHITE_BLUE[Math.Min(index, RED_WHITE_BLUE.Length - 1)];
                        break;
                    case ColorRamp.THERMAL:
                        uiColor = THERMAL[Math.Min(index, THERMAL.Length - 1)];
                        break;
                    case ColorRamp.HEATMAP:
                        uiColor = HEATMAP[index];
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // BitConverter uses the machine's byte order. On little-endian hardware 0xAARRGGBB
            // comes out as B, G, R, A, the same layout GetPixelColor reads.
            return BitConverter.GetBytes(uiColor);
        }

        /// <summary>
        /// Searches the gradient's current CustomHeatmap, so the result changes after that ramp is
        /// rebuilt. Duplicate colors return the first index.
        /// </summary>
        static public int GetIndexInCustomRamp(uint color, ColorGradient colGradient)
        {
            uint[] colRamp = colGradient.CustomHeatmap;
            return Array.FindIndex(colRamp, (x) => x == color);
        }

        /// <summary>
        /// Unlike GetColorByteArrayInRamp, index 0 is a real lookup here, and only negative indices
        /// return white.
        /// </summary>
        static public byte[] GetColorByteArrayInCustomRamp(int index, ColorGradient colGradient)
        {
            uint uiColor = 0;
            if (index >= MaxColor)
                index = MaxColor - 1;
            if (index < 0)
                return new byte[] { 255, 255, 255, 255 };

            try
            {
                // If the gradient's MaxColorCount is below 65536, an index between its length and
                // 65535 passes the clamp and throws IndexOutOfRangeException from this line.
                uiColor = colGradient.CustomHeatmap[index];
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return BitConverter.GetBytes(uiColor);
        }

        /// <summary>
        /// Returns a new array with the same values in the same order, so the static ramp does not
        /// share storage with its source table.
        /// </summary>
        static uint[] convertColorRamp(uint[] srcRamp)
        {
            List<uint> list = new List<uint>();
            foreach (uint clr in srcRamp)
            {
                list.Add(clr);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Converts color to ARGB uint value.
        /// </summary>
        /// <param name="color"></param>
        /// <returns>uint color value. 0xAARRGGBB</returns>
        static public uint ToArgb(Color color)
        {
            // Packs channels as 0xAARRGGBB. For example, A=255, R=0, G=255, B=0 gives 0xFF00FF00.
            return (uint)color.A << 24 | (uint)color.R << 16 | (uint)color.G << 8 | (uint)color.B;
        }

        /// <summary>
        /// Converts unsigned integer color value in WPF color value.
        /// </summary>
        /// <param name="uiColor"></param>
        /// <returns></returns>
        static public Color FromInt(uint uiColor)
        {
            // Inverse of ToArgb: each shift moves a channel into the low byte, and the byte cast
            // drops the higher bits. 0xFF00FF00 gives back A=255, R=0, G=255, B=0.
            byte a = (byte)(uiColor >> 24);
            byte r = (byte)(uiColor >> 16);
            byte g = (byte)(uiColor >> 8);
            byte b = (byte)uiColor;
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Convert a 2D pixel array into a color value using the width and the x- and y-coordinate of a pixel to get its value.
        /// </summary>
        /// <param name="pixels">Pixelarray in format BGRA (1 Byte blue, 1 Byte green, 1 Byte red, 1 Byte transparency)</param>
        /// <param name="x">x-coordinate</param>
        /// <param name="y">y-coordinate</param>
        /// <param name="width">Width of the texture.</param>
        /// <returns></returns>
        static public Color GetPixelColor(byte[] pixels, int x, int y, uint width)
        {
            // The pixel index is multiplied by 4 because each pixel takes four bytes in the BGRA
            // buffer.
            int index = (int)ArrayIndex.From2D(x, y, width);
            int index4 = index * 4;

            // Checks that all four bytes of the pixel fit in the buffer. On failure it logs and
            // returns transparent black instead of throwing.
            if (index4 + 3 > pixels.Length - 1)
            {
                Logger.LogError("GetPixelColor(...) failed! Try to get pixelcolor from out of bound!");
                return Color.FromArgb(0x00, 0x00, 0x00, 0x00);
            }

            byte byte1 = pixels[index4 + 0];
            byte byte2 = pixels[index4 + 1];
            byte byte3 = pixels[index4 + 2];
            byte byte4 = pixels[index4 + 3];

            // Reorders the stored B, G, R, A bytes into FromArgb's A, R, G, B argument order.
            return Color.FromArgb(byte4, byte3, byte2, byte1);
        }
        #endregion
    }

    /// <summary>
    /// One control point of a gradient. r, g and b are scaled by 255 when the ramp is built, and p
    /// is the position that getColorAtValue compares input values against.
    /// </summary>
    public class ColorPoint
    {
        public double r, g, b, p;
        public ColorPoint(double red, double green, double blue, double pos)
        {
            r = red;
            g = green;
            b = blue;
            p = pos;
        }
    }
    /// <summary>
    /// Builds a color ramp by sampling linear interpolation between positioned ColorPoint entries
    /// at MaxColorCount evenly spaced values. CustomHeatmap is recomputed only by the constructors,
    /// the MaxColorCount setter and SetMaxColorPosition.
    /// </summary>
    public class ColorGradient
    {
        private int m_MaxColorCount = 65536;
        public int MaxColorCount
        {
            get { return m_MaxColorCount; }
            // Setting this rebuilds the whole ramp at the new size, which is also the way to apply
            // points added through addColorPoint.
            set
            {
                m_MaxColorCount = value;
                CustomHeatmap = createHeatmapColorRamp();
            }
        }

        /// <summary>
        /// One packed 0xAARRGGBB entry per sample. It has fewer than MaxColorCount entries only
        /// when a sample is skipped in createHeatmapColorRamp.
        /// </summary>
        public uint[] CustomHeatmap { get; private set; }

        /// <summary>
        /// Kept sorted by ascending p by addColorPoint, and getColorAtValue depends on that order.
        /// </summary>
        private List<ColorPoint> ColorSpreadList = new List<ColorPoint>();

        /// <summary>
        /// Reference position from the setting that SetMaxColorPosition measures its scale factor
        /// against.
        /// </summary>
        public double InitialMaxColorStartsAt
        {
            get { return m_ColorScaleSetting.MaxSpreadBaseColorPosition; }
        }

        public double MaxColorStartsAt { get; private set; }
        /// <summary>
        /// Rescales every point position in proportion and rebuilds the ramp. For example, with a
        /// reference position of 100 and a new position of 50, the scale factor is 0.5, so a point
        /// at 40 moves to 20.
        /// </summary>
        public void SetMaxColorPosition(double newMaxColorPosition)
        {

            // Positions come from the setting's point list rather than the current
            // ColorSpreadList, and entry i there must line up with entry i of ColorSpreadList.
            var initialColorPoints = this.m_ColorScaleSetting.GetColorPointList();

            // calculate scaleFactor, since we need to scale all colors from the old to the new position
            double scaleFactor = newMaxColorPosition / this.InitialMaxColorStartsAt;

            // Loops over ColorSpreadList, so the setting's list must have at least as many
            // entries, or indexing initialColorPoints throws.
            for (int i = 0; i < this.ColorSpreadList.Count; i++)
            {
                double newPosition = (initialColorPoints[i].p * scaleFactor) / 1;
                this.ColorSpreadList[i].p = newPosition;
            }
            // Ramp is rebuilt before MaxColorStartsAt is updated. The build does not read that
            // property.
            CustomHeatmap = createHeatmapColorRamp();
            this.MaxColorStartsAt = newMaxColorPosition;
        }

        /// <summary>
        /// Source of the base points and the reference position. The default constructor fills it,
        /// and the second constructor replaces it with the caller's object.
        /// </summary>
        ColorScaleSetting m_ColorScaleSetting = new ColorScaleSetting();

        /// <summary>
        /// Default gradient with six base colors at 0, 20, 40, 60, 80 and 100: white, blue, cyan,
        /// green, yellow, red.
        /// </summary>
        public ColorGradient()
        {
            m_ColorScaleSetting.InsertSpreadBasePoint(0, new SpreadBaseColor(255, 255, 255));
            m_ColorScaleSetting.InsertSpreadBasePoint(20, new SpreadBaseColor(0, 0, 255));
            m_ColorScaleSetting.InsertSpreadBasePoint(40, new SpreadBaseColor(0, 255, 255));
            m_ColorScaleSetting.InsertSpreadBasePoint(60, new SpreadBaseColor(0, 255, 0));
            m_ColorScaleSetting.InsertSpreadBasePoint(80, new SpreadBaseColor(255, 255, 0));
            m_ColorScaleSetting.InsertSpreadBasePoint(100, new SpreadBaseColor(255, 0, 0));
            this.MaxColorStartsAt = 100;
            // Point list is taken only after all base points are inserted, then the ramp is built
            // from it.
            ColorSpreadList = m_ColorScaleSetting.GetColorPointList();
            CustomHeatmap = createHeatmapColorRamp();
        }
        /// <summary>
        /// Uses the given setting as is. MaxColorStartsAt is not assigned here and keeps its
        /// default of 0.
        /// </summary>
        public ColorGradient(ColorScaleSetting colorScaleSetting)
        {
            m_ColorScaleSetting = colorScaleSetting;
            ColorSpreadList = m_ColorScaleSetting.GetColorPointList();
            CustomHeatmap = createHeatmapColorRamp();
        }

        /// <summary>
        /// Samples getColorAtValue at i / MaxColorCount for each i from 0 up to MaxColorCount - 1
        /// and stores each result as an opaque packed color.
        /// </summary>
        private uint[] createHeatmapColorRamp()
        {
            List<uint> colRamp = new List<uint>();

            for (int i = 0; i < MaxColorCount; i++)
            {
                double red = 0;
                double green = 0;
                double blue = 0;

                // Sample values lie in [0, 1). With 65536 samples, i = 32768 gives 0.5.
                double valueAt = (double)i / (double)MaxColorCount;

                getColorAtValue(valueAt, out red, out green, out blue);

                // A sample whose component is exactly -1 is dropped without a placeholder, which
                // shortens the array and shifts every later index down by one.
                if ((red == -1) || (green == -1) || (blue == -1))
                    continue;

                // Components are expected in 0 to 1. The byte cast truncates, so 0.5 becomes 127.
                byte idxR = (byte)(red * 255);
                byte idxG = (byte)(green * 255);
                byte idxB = (byte)(blue * 255);

                // Alpha is fixed at 255, so every ramp entry is opaque.
                Color colTmp = Color.FromArgb(255, idxR, idxG, idxB);
                uint uiColorTmp = Helpers.ColorUtil.ToArgb(colTmp);

                colRamp.Add(uiColorTmp);
            }


            return colRamp.ToArray();
        }

        /// <summary>
        /// Inserts the point before the first point with a larger position, keeping the list
        /// sorted. A point equal to an existing position goes after it, and a point past the end is
        /// appended. CustomHeatmap is not rebuilt here.
        /// </summary>
        public void addColorPoint(float red, float green, float blue, float value)
        {
            for (int i = 0; i < ColorSpreadList.Count; i++)
            {
                if (value < ColorSpreadList[i].p)
                {
                    ColorSpreadList.Insert(i, new ColorPoint(red, green, blue, value));
                    return;
                }
            }

            ColorSpreadList.Add(new ColorPoint(red, green, blue, value));
        }
        /// <summary>
        /// Linearly interpolates between the two points around value. Values below the first point
        /// take its color, and values at or past the last point take the last color. An empty point
        /// list throws when the last entry is read.
        /// </summary>
        public void getColorAtValue(double value, out double red, out double green, out double blue)
        {
            // These defaults are overwritten on every path that returns.
            red = 1;
            green = 1;
            blue = 1;

            for (int i = 0; i < ColorSpreadList.Count; i++)
            {
                ColorPoint currC = ColorSpreadList[i];

                // Strict comparison: a value equal to a point's position is handled by the next
                // point, or by the last-color fallback.
                if (value < currC.p)
                {
                    // on the first position, lastValue will be == currValue -> currValue
                    ColorPoint prevC = ColorSpreadList[Math.Max(0, i - 1)];
                    // valRange is negative for a sorted list, and it is zero only at i = 0, where
                    // prevC and currC are the same point.
                    double valRange = prevC.p - currC.p;
                    double weight = 0;

                    if (valRange != 0)
                        weight = (value - currC.p) / valRange;

                    // Blends prevC and currC by weight. In the example, green 0 at prevC and 1 at
                    // currC gives (0 - 1) * 0.5 + 1 = 0.5.
                    red = ((prevC.r - currC.r) * weight) + currC.r;
                    green = ((prevC.g - currC.g) * weight) + currC.g;
                    blue = ((prevC.b - currC.b) * weight) + currC.b;

                    return;
                }
            }
            // if it's bigger than last color pos, return the last color at last pos
            red = ColorSpreadList[ColorSpreadList.Count - 1].r;
            green = ColorSpreadList[ColorSpreadList.Count - 1].g;
            blue = ColorSpreadList[ColorSpreadList.Count - 1].b;
            return;
        }
    }

    /// <summary>
    /// Frame counter for data binding. Call Calculate once per rendered frame, and RawFPS and FPS
    /// then show the number of calls counted during the previous full second.
    /// </summary>
    public class CalculateFPS : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed. The null
        /// check skips raising the event when nothing is subscribed.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Text form of RawFPS. It has no setter of its own, so RawFPS raises its change
        /// notification.
        /// </summary>
        public string FPS
        {
            get { return this.RawFPS.ToString(); }
        }

        private int m_fpsTimesRendered = 0;
        public int RawFPS
        {
            set
            {
                this.m_fpsTimesRendered = value;

                // Both names are raised on every set, even when the value is unchanged, so bound
                // text refreshes on each call to Calculate.
                NotifyPropertyChanged("RawFPS");
                NotifyPropertyChanged("FPS");
            }
            get
            {
                return this.m_fpsTimesRendered;
            }
        }

        /// <summary>
        /// Intended to be called once per frame. Each call counts one frame and republishes the
        /// last completed second's count.
        /// </summary>
        public void Calculate()
        {
            try
            {
                this.RawFPS = this.CalculateFrameRate();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        //calc framerate
        int lastFrameRate;
        /// <summary>
        /// Frames counted since lastTick.
        /// </summary>
        int frameRate;
        /// <summary>
        /// Start of the current counting window in milliseconds, taken when the object is created.
        /// </summary>
        int lastTick = Environment.TickCount;
        /// <summary>
        /// Returns the count from the last completed window, so it reads 0 until at least one
        /// second has passed since creation.
        /// </summary>
        public int CalculateFrameRate()
        {
            // The int subtraction still gives the right elapsed time after Environment.TickCount
            // wraps from int.MaxValue to a negative value.
            if (Environment.TickCount - lastTick >= 1000)
            {
                // Publishes the finished window's count and starts a new window. A window can run
                // longer than 1000 ms because it only closes on the next call.
                lastFrameRate = this.frameRate;
                this.frameRate = 0;
                lastTick = Environment.TickCount;
            }
            // Counted after any reset, so the frame that closes a window becomes the first frame
            // of the next one.
            frameRate++;

            return lastFrameRate;
        }
    }
}
