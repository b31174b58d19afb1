/*
 * Shared constants and helpers for corridor analysis: context keys, grid column captions,
 * localized road type labels, formatting of result rows and numbers, a message for an unsuitable
 * project, and Douglas–Peucker polyline simplification. All members are static and keep no state
 * between calls.
 */
using BelraVel.Util;
using NCKoridor.Util;
using Sylarel.Topology.Geometries;
using NETUtils.GUI;
using NetworkDataStructure;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace NCKoridor.Util
{
    public static class Core
    {        
        public const string FilterKey = "Rot_CorridorFilter_Key";
        public const string AnalyzerKey = "Rot_Analyzer_Key";
        internal const string ProjectPathKey = "Rot_Project_Path";
        internal const string AnalysisFormKey = "Analysis_Form_Key";
        public const string RegenMessage = "REGEN";      

        public const int SignificantDigits = 2;

        public const string Space = "        ";

        public const string DgvComponentImageCaption = "ComponentImage";
        public const string DgvComponentNameCaption = "ComponentName";
        public const string DgvMinCaption = "MinValue";
        public const string DgvMaxCaption = "MaxValue";
        public const string DgvNormMaxCaption = "NormalizationMin";
        public const string DgvNormMinCaption = "NormalizationMax";
        public const string DgvWeightCaption = "ComponentWeight";
        public const string DgvComponentCaption = "Component";
        public const string DgvEditButtonCaption = "ComponentEdit";        

        /// <summary>
        /// Labels are looked up once, when the class is first initialized, and then stay fixed.
        /// </summary>
        public static readonly string[] RoadTags = new string[]
        {
            MultiLang.ml.ml_string(61, "Normal"),
            MultiLang.ml.ml_string(62, "Köprü"),
            MultiLang.ml.ml_string(63, "Tünel"),
            MultiLang.ml.ml_string(64, "Viyadük"),
            MultiLang.ml.ml_string(65, "Diğer"),
        };

        /// <summary>
        /// Cost is shown as a percentage of referenceCost: with ResultCost 150 and referenceCost
        /// 200 the cell reads "%75". Slopes are fractions scaled by 100, so 0.034 becomes "%3.4". A
        /// referenceCost of zero yields Infinity or NaN rather than an exception.
        /// </summary>
        public static object[] GenerateResultRow(int id, ICompoundResult compound, double referenceCost)
        {
            var costPercent = (compound.ResultCost / referenceCost) * 100D;

            return new object[]
                {
                id,
                Math.Round(compound.ResultLength, SignificantDigits),
                "%" + Math.Round(costPercent, SignificantDigits),
                "%" + Math.Round(compound.AvgSlope * 100, SignificantDigits),
                "%" + Math.Round(compound.MaxSlope * 100,SignificantDigits),
                };
        }

        /// <summary>
        /// Always yields two decimal places: 3.1 rounds to "3.1", the dot is at index 1, count = 1
        /// + 1 + 2 − 3 = 1, so one zero is added to give "3.10"; 5 has no dot and becomes "5.00".
        /// </summary>
        public static string ConvertToFormattedString(double val)
        {
            var temp = Math.Round(val, SignificantDigits).ToString(Statics.UsCulture);

            int dotIndex = temp.LastIndexOf('.');
            if (dotIndex >= 0)
            {
                var count = dotIndex + 1 + SignificantDigits - temp.Length;
                while (count-- > 0)
                    temp += "0";
                return temp;
            }

            return temp + ".00";

        }

        public static void ShowInvalidProjectMessage()
        {
            MessageBoxNET.Show(MultiLang.ml.ml_string(66, "Koridor Analizi için uygun bir proje açılmış olmalıdır"));
        }

        /// <summary>
        /// Recursively simplifies a polyline, keeping any point that lies farther than epsilon from
        /// the chord between the current endpoints. Example with epsilon 0.5: (0,0),(1,1),(2,0)
        /// gives a chord along y = 0; (1,1) is 1 away, so the list splits there and all three
        /// points are kept.
        /// </summary>
        public static List<Coordinate> DPReduce(List<Coordinate> coordList, double epsilon)
        {
            // Short lists are returned as the same instance, not as a copy.
            if (coordList.Count <= 2)
                return coordList;

            var p1 = coordList[0];
            var p2 = coordList[coordList.Count - 1];

            double maxDist = 0;
            int index = -1;

            for (int i = 1; i < coordList.Count; ++i)
            {
                var p = coordList[i];
                double A = p2.X - p1.X;
                double B = p2.Y - p1.Y;
                // Perpendicular distance from p to the line through p1 and p2, computed as the
                // cross product magnitude divided by the chord length. If p1 and p2 coincide the
                // result is NaN, no point beats 0, and only the endpoints are returned.
                double d = Math.Abs(A * (p1.Y - p.Y) - (p1.X - p.X) * B) / Math.Sqrt(A * A + B * B);
                if (d > maxDist)
                {
                    maxDist = d;
                    index = i;
                }
            }

            // Every point lies within epsilon of the chord, so only the two endpoints remain.
            if (maxDist <= epsilon)
                return new List<Coordinate>() { p1, p2 };

            var result1 = new List<Coordinate>();

            // The split point at index ends the first half and also starts the second half.
            for (int i = 0; i <= index; ++i)
            {
                result1.Add(coordList[i]);
            }

            result1 = DPReduce(result1, epsilon);

            var result2 = new List<Coordinate>();

            for (int i = index; i < coordList.Count; ++i)
            {
                result2.Add(coordList[i]);
            }

            result2 = DPReduce(result2, epsilon);

            // Drops the copy of the split point, which result2 already begins with.
            result1.RemoveAt(result1.Count - 1);
            result1.AddRange(result2);

            return result1;
        }
    }
}
