#region

using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Sylarel.Interop;
using Sylarel.Interop.NMath;

#endregion

namespace BelraVel.Util
{
    /// <summary>
    /// Provides static and constant class members.
    /// </summary>
    public static class Statics
    {
        #region PInvokes

        /// <summary>
        /// Sets the floating-point control word of the C runtime for this process; the mask selects
        /// which control bits the new value replaces.
        /// </summary>
        [DllImport("msvcrt.dll")]
        public static extern uint _controlfp(uint IN_New, uint IN_Mask);

        #endregion

        #region Consts

        /// <summary>
        /// The color used for checked network elements.
        /// Corresponds to red.
        /// </summary>
        public const NCColor CheckedColor = NCColor.Red;


        /// <summary>
        /// The color used for selected network elements.
        /// Corresponds to yellow.
        /// </summary>
        public const NCColor SelectedColor = NCColor.Yellow;

        /// <summary>
        /// The color used for network elemnents that will be added for the second time.
        /// Corresponds to blue;
        /// </summary>
        public const NCColor AddedColor = NCColor.Blue;

        /// <summary>
        /// The color used for invisible network elements.
        /// </summary>
        public const NCColor InvisibleColor = NCColor.White;

        /// <summary>
        /// The tag of the element data
        /// </summary>
        public const string GeometryTag = "Geometry";

        /// <summary>
        /// The tag of the geometry length
        /// </summary>
        public const string LengthTag = "Length";

        /// <summary>
        /// The tag of the average slope
        /// </summary>
        public const string AvgSlopeTag = "AverageSlope";

        /// <summary>
        /// The tag of the max slope
        /// </summary>
        public const string MaxSlopeTag = "MaxSlope";

        /// <summary>
        /// The tag of the total cost
        /// </summary>
        public const string TotalCostTag = "TotalCost";

        /// <summary>
        /// The initial heap's capacity.
        /// </summary>
        public const int HeapCapacity = 512;

        /// <summary>
        /// The initial set's capacity;
        /// </summary>
        public const int InitialSetSize = 1024;

        /// <summary>
        /// The number of neighbours of a grid point.
        /// </summary>
        public const int NeighbourCount = 8;

        /// <summary>
        /// The tolerance of slope angles that is denoted in degrees.
        /// </summary>
        public const double VarianceAngle = 30.0;

        /// <summary>
        /// The number of degrees a full line is comprised from.
        /// </summary>
        public const double StraightAngle = 180.0;

        /// <summary>
        /// The number of degrees a full circle is comprised from.
        /// </summary>
        public const double FullAngle = 360.0;

        /// <summary>
        /// The string given to nameless roads to identify them.
        /// </summary>
        public static string NamelessRoad = MultiLang.ml.ml_string(85,"İsimsiz Yol");

        /// <summary>
        /// The duration in seconds after that we need to wait in order to it is
        /// safe to execute <see cref="CorridorCalculator.FindShortestPath"/>
        /// for a second time.
        /// </summary>
        public const double ShortestResultCacheDuration = 1;

        /// <summary>
        /// The degree of fragmentation of the K-D tree that stores
        /// the sampled vertices of a given corridor.
        /// </summary>
        public const int BucketSize = 32;

        /// <summary>
        /// The maximum number of depth's the K-D tree can have.
        /// </summary>
        public const int MaxTreeDepth = 12;

        /// <summary>
        /// The tolerance value that is used for comparisons.
        /// </summary>
        public const double Tolerance = 0.00000001;

        /// <summary>
        /// The culture info for the US region, used for number formatting and parsing, so text
        /// stays invariant to the machine locale.
        /// </summary>
        public static readonly CultureInfo UsCulture = new CultureInfo("en-US");

        /// <summary>
        /// The <see cref="XmlWriterSettings"/> to use when <see cref="DocumentState"/>
        /// is saved to a string.
        /// </summary>
        public static readonly XmlWriterSettings DefaultWriterSettings;

        /// <summary>
        /// The layer of the resulting line output.
        /// </summary>
        public const string LayerLR = "KRD_SONUC_NORMAL";

        /// <summary>
        /// The layer of the grid lines.
        /// </summary>
        public const string LayerGrid = "KRD_YOL";

        /// <summary>
        /// The tunnel layer name.
        /// </summary>
        public const string LayerTunnelPrefix = "KRD_TUNEL";

        /// <summary>
        /// The brige layer name.
        /// </summary>
        public const string LayerBridgePrefix = "KRD_KOPRU";

        /// <summary>
        /// The viaduct layer name.
        /// </summary>
        public const string LayerViaductPrefix = "KRD_VIYADUK";

        /// <summary>
        /// The layer where the boundary's are put.
        /// </summary>
        public const string LayerBoundaryPrefix = "KRD_SINIR";

        /// <summary>
        /// The layer where the prohibited regions are stored.
        /// </summary>
        public const string LayerProhibitedPrefix = "KRD_YASAK";

        /// <summary>
        /// The layer where the criteria are stored.
        /// </summary>
        public const string LayerCriteriaPrefix = "KRD_KRI";

        /// <summary>
        /// The layer where the constant heights are stored.
        /// </summary>
        public const string LayerConstantHeight = "KRD_SABITKOT";

        /// <summary>
        /// The layer where the result line is created.
        /// </summary>
        public const string LayerResult = "KRD_KISAYOL_SONUC";
        /// <summary>
        /// Layer name read back as a finished result, distinct from LayerResult where the result
        /// line is created.
        /// </summary>
        public const string ReadLayerResult = "KRD_KISAYOL_OK";

        /// <summary>
        /// The layer of the start and end point.
        /// </summary>
        public const string LayerStartEnd = "KRD_BASBIT";

        /// <summary>
        /// The layer of the mid points.
        /// </summary>
        public const string LayerMidPoint = "KRD_ARANOKTA";

        /// <summary>
        /// The cachesize for the temporary dictionaries of heights and location costs; they are
        /// cleared when they reach it
        /// </summary>
        public const int TempDictionaryMaxSize = 1048576; //1024^2* 2^0

        /// <summary>
        /// Data exchange between topology and geographicfunction interop are done with double type
        /// and because of that small precision differences are possible.
        /// This epsilon is used to avoid those differences and normalize
        /// some computational geometric functions' inputs
        /// </summary>
        public const double Epsilon = 0.00001;

        /// <summary>
        /// Predefined filter object for updating network comport with 
        /// dups files.
        /// </summary>
        public static readonly object[] PlineObjectsFilter = { 7 };

        /// <summary>
        /// Predefined filter object for updating network comport with 
        /// dupn files.
        /// </summary>
        public static readonly object[] PointObjectFilter = { 1 };

        /// <summary>
        /// The color of disabled criterion components within criterion settings
        /// datagridview
        /// </summary>
        public static readonly Color DisabledColor = SystemColors.ControlLight;


        #region AppDomain cache keys
        /// <summary>
        /// Keys for the in-process cache returned by CacheManager; a key's string hash is what the
        /// cache stores, so renaming a key orphans entries stored under the old one.
        /// </summary>
        internal const string GridMetaCacheKey = "gridMetaRotKey";
        internal const string GridDataCacheKey = "gridDataRotKey";
        internal const string AnalyzerMetaCacheKey = "analyzerMetaRotKey";
        internal const string AnalyzerDataCacheKey = "analyzerDataRotKey";
        internal const string AnalyzerLastUsedGridMetaKey = "analyzerLastUsedGridMetaKey";
        public const string GridElementCountCacheKey = "gridElementConutKey";
        #region Messages


        /// <summary>
        /// Resolved once through MultiLang when the class is first used, so a language switch later
        /// does not change this text.
        /// </summary>
        public static string ImproperGeometryMessage = MultiLang.ml.ml_string(86, "Kullanılan geometri(ler) verilen kriterlere uygun değil. Sonuç üretilmeyecek.");

        #endregion End Messages

        #endregion End cache keys
        #endregion

        /// <summary>
        /// The static constructor runs once before any member of Statics is first used, so the
        /// control-word change and the library registration happen on first touch of any constant
        /// holder member.
        /// </summary>
        static Statics()
        {
            // Settings for compact single-line XML: no declaration, no indentation and no newline
            // translation.
            DefaultWriterSettings = new XmlWriterSettings();
            DefaultWriterSettings.OmitXmlDeclaration = true;
            DefaultWriterSettings.Indent = false;
            DefaultWriterSettings.NewLineHandling = NewLineHandling.None;
            DefaultWriterSettings.Encoding = Encoding.UTF8;

            // Changes the floating-point control word for the calling thread's runtime as a side
            // effect of first touching Statics.
            _controlfp(0x8001F, 0xFFFFF);

            // Registration must follow the control-word change because it constructs a topology
            // object.
            RegisterGisLib();
        }


        /// <summary>
        /// Returns a string representation of a road tag.
        /// </summary>
        /// <param name="tag">The road tag.</param>
        /// <returns>A string representation of <paramref name="tag"/>.</returns>
        public static string GetNameOf(RoadTag tag)
        {
            switch (tag)
            {
                case RoadTag.NORMAL: return MultiLang.ml.ml_string(113, "NORMAL");
                case RoadTag.BRIDGE: return MultiLang.ml.ml_string(114, "KÖPRÜ");
                case RoadTag.TUNNEL: return MultiLang.ml.ml_string(115, "TÜNEL");
                case RoadTag.VIADUCT: return MultiLang.ml.ml_string(116, "VİYADÜK");
                default: return MultiLang.ml.ml_string(117, "DİĞER");
            }
        }

        /// <summary>
        /// Euclidean distance in the XY plane; any Z component of the coordinates is ignored.
        /// </summary>
        public static double Distance(Coor c1, Coor c2)
        {
            return Math.Sqrt(DistanceSquared(c1, c2));
        }

        /// <summary>
        /// Squared planar distance, cheaper than Distance when only comparisons are needed.
        /// Example: (0,0) and (3,4) give 25.
        /// </summary>
        public static double DistanceSquared(Coor c1, Coor c2)
        {
            double dx = c1.X - c2.X;
            double dy = c1.Y - c2.Y;

            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Skips the indices 1, 4, 14 and 15 and returns the first index at or after colorIndex not
        /// among them. Example: 14 gives 16, 3 gives 3.
        /// </summary>
        public static int GetNextAvailableColor(int colorIndex)
        {
            while (colorIndex == (int)SelectedColor ||
                   colorIndex == (int)AddedColor ||
                   colorIndex == (int)InvisibleColor ||
                   colorIndex == (int)CheckedColor)
                colorIndex++;
            return colorIndex;
        }

        /// <summary>
        /// Stores the current time under a key made from the long date string, so repeated calls on
        /// the same day overwrite one slot.
        /// </summary>
        private static void RegisterGisLib()
        {
            var ad = AppDomain.CurrentDomain;
            ad.SetData(DateTime.Now.ToLongDateString(), DateTime.Now);

            // Constructs a throwaway point only so that the topology library is loaded and
            // initialised before use.
            new Sylarel.Topology.Geometries.Point(0, 0);
        }

        public static string ModulePath
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Plain string concatenation with a backslash, so the path is only valid for Windows-style
        /// module locations.
        /// </summary>
        public static string TemplateMDBFilePath
        {
            get { return ModulePath + @"\Template.mdb"; }
        }
    }
}
