// Stand-in for the Sylarel host SDK: geo functions (Sylarel.GeoFunction), written from how NcKoridor
// calls them. Surfaces are read from ESRI ASCII grids (.asc) and interpolated bilinearly.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Sylarel.Interop;
using Sylarel.Interop.NMath;

namespace Sylarel.GeoFunction
{
    public interface ISylarelGeoFunction
    {
        /// <summary>Gives the lowest and the highest value of the surface.</summary>
        void Init(out double min, out double max);

        /// <summary>Sets coor.Val to the surface's value at coor.C; fails outside the surface.</summary>
        SylarelResult GeoFunction(ref Coor3DVal coor);

        void Done();
    }

    public interface IWorldSettings
    {
        WorldType GetWorld(string name);
    }

    /// <summary>The host's registry of geo functions.</summary>
    public static class Manager
    {
        public static bool Initialized { get; private set; }

        public static void Init()
        {
            Initialized = true;
        }
    }

    public class AsciiGridGeoFunction : ISylarelGeoFunction, IWorldSettings
    {
        private readonly int cols, rows;
        private readonly double xll, yll, cellSize, noData;
        private readonly double[,] values; // [row from south, column]

        public AsciiGridGeoFunction(string path)
        {
            var tokens = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int pos = 0;
            bool center = false;
            noData = double.NaN;
            while (char.IsLetter(tokens[pos][0]))
            {
                var key = tokens[pos].ToLowerInvariant();
                var value = double.Parse(tokens[pos + 1], CultureInfo.InvariantCulture);
                pos += 2;
                switch (key)
                {
                    case "ncols": cols = (int)value; break;
                    case "nrows": rows = (int)value; break;
                    case "xllcorner": xll = value; break;
                    case "yllcorner": yll = value; break;
                    case "xllcenter": xll = value; center = true; break;
                    case "yllcenter": yll = value; center = true; break;
                    case "cellsize": cellSize = value; break;
                    case "nodata_value": noData = value; break;
                }
            }
            if (center)
            {
                xll -= cellSize / 2;
                yll -= cellSize / 2;
            }
            values = new double[rows, cols];
            for (int r = rows - 1; r >= 0; r--)
                for (int c = 0; c < cols; c++)
                    values[r, c] = double.Parse(tokens[pos++], CultureInfo.InvariantCulture);
        }

        public void Init(out double min, out double max)
        {
            var valid = values.Cast<double>().Where(v => v != noData).ToArray();
            min = valid.Min();
            max = valid.Max();
        }

        public void Done()
        {
        }

        public WorldType GetWorld(string name)
        {
            return new WorldType
            {
                Cll = new Coor(xll, yll),
                Cur = new Coor(xll + cols * cellSize, yll + rows * cellSize)
            };
        }

        public SylarelResult GeoFunction(ref Coor3DVal coor)
        {
            double fx = (coor.C.C.X - xll) / cellSize;
            double fy = (coor.C.C.Y - yll) / cellSize;
            if (fx < 0 || fy < 0 || fx > cols || fy > rows)
                return SylarelResult.Error;
            // Between cell centres; the outer half cells take the nearest centre.
            double gx = Math.Min(Math.Max(fx - 0.5, 0), cols - 1);
            double gy = Math.Min(Math.Max(fy - 0.5, 0), rows - 1);
            int c0 = (int)gx, r0 = (int)gy;
            int c1 = Math.Min(c0 + 1, cols - 1), r1 = Math.Min(r0 + 1, rows - 1);
            double tx = gx - c0, ty = gy - r0;
            double v00 = values[r0, c0], v01 = values[r0, c1], v10 = values[r1, c0], v11 = values[r1, c1];
            if (v00 == noData || v01 == noData || v10 == noData || v11 == noData)
                return SylarelResult.Error;
            coor.Val = (v00 * (1 - tx) + v01 * tx) * (1 - ty) + (v10 * (1 - tx) + v11 * tx) * ty;
            return SylarelResult.Ok;
        }
    }
}
