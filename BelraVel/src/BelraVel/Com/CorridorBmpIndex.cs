/*
 * Rasterises a border polygon and a set of area polygons into a 32-bit bitmap, one pixel per grid
 * step, and answers per-cell allowed or blocked queries from it. The constructor fills the border
 * white, paints outer rings black and inner rings white in descending area order, then locks the
 * pixels read-only. IsAllowed reads those locked bytes until Dispose unlocks and frees the bitmap,
 * so queries must not follow Dispose.
 */
using Sylarel.Interop;
using Sylarel.Interop.NMath;
using BelraVel.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace BelraVel.Com
{
    public class CorridorBmpIndex : ICorridorBmpIndex, IDisposable
    {
        /// <summary>
        /// Stays locked from the end of the constructor until Dispose; IsAllowed reads pixels
        /// through its Scan0 and Stride.
        /// </summary>
        BitmapData bmpData;
        Bitmap bmp;

        public CorridorBmpIndex(PPLineType border, Sylarel.Interop.NcApi.ISylarelObjectCollection prohibitedItems, 
            Resolution resolution)
        {
            var borderLimits = border.GetLimits();

            var LL = borderLimits.Cll;
            var UR = borderLimits.Cur;

            var limitY = UR.Y - LL.Y;
            var limitX = UR.X - LL.X;

            double networkStep = CorridorUtil.Instance.ComputeNetworkStep(borderLimits, resolution);

            // Truncation drops a partial last cell: a 105-unit width with a step of 10 gives 10
            // pixels, so cell indices run 0 to 9.
            int bmpWidth = (int)(limitX / networkStep);
            int bmpHeight = (int)(limitY / networkStep);

            bmp = new Bitmap(bmpWidth, bmpHeight, PixelFormat.Format32bppRgb);
            using (Graphics graphics = Graphics.FromImage(bmp))
            {
                // Pixel rows grow with map Y, so the image is stored upside down; this is harmless
                // because IsAllowed indexes rows with the same y.
                var points = GetPoints(border, LL, networkStep);
                if (points.Length < 3)
                {
                    graphics.Dispose();
                    bmp.Dispose();
                    throw new Exception(MultiLang.ml.ml_string(53, "Sınır alanı geçersiz"));
                }

                // Only the border interior is painted white; pixels outside it keep the bitmap's
                // initial colour and so read as blocked.
                graphics.FillPolygon(Brushes.White, points);


                // The outer and inner rings of every item are gathered into one complex poly so
                // they can be tagged and sorted together.
                var polyPart = SylarelApplication.Current.Sylarel.NewPoly() as ISylarelComplexPoly;

                SylarelObjectEx obj = SylarelObjectEx.CreateNew();
                var prohItemLength = prohibitedItems.NumElem;
                for (int i = 0; i < prohItemLength; i++)
                {
                    prohibitedItems.Get(i, ref obj);

                    ISylarelComplexPoly poly = obj.P as ISylarelComplexPoly;
                    if (poly != null)
                    {
                        for (int j = 0; j < poly.Outs.Num; j++)
                        {
                            polyPart.Outs.Add(poly.Outs[j]);
                        }

                        for (int j = 0; j < poly.Ins.Num; j++)
                        {
                            polyPart.Ins.Add(poly.Ins[j]);
                        }
                    }
                }

                var polyAreaList = new List<PPLineType>();
                var polyCollection = polyPart.Outs;
                var polylength = polyCollection.Num;
                for (int i = 0; i < polylength; i++)
                {
                    var item = polyCollection[i];
                    // The name tag survives sorting and tells the drawing loop which colour to
                    // use: outer rings black, inner rings white.
                    item.SetName("O");
                    polyAreaList.Add(item);
                }

                polyCollection = polyPart.Ins;
                polylength = polyCollection.Num;
                for (int i = 0; i < polylength; i++)
                {
                    var item = polyCollection[i];
                    item.SetName("I");
                    polyAreaList.Add(item);
                }

                // Largest first, so smaller rings paint over larger ones: a hole drawn after its
                // enclosing outer ring reopens that area, and an outer ring nested inside a hole
                // blocks it again.
                polyAreaList.Sort(new PolyAreaComparer());

                foreach (var item in polyAreaList)
                {
                    Brush brush = Brushes.White;
                    Pen pen = Pens.White;

                    if ((string)item.Name == "O")
                    {
                        brush = Brushes.Black;
                        pen = Pens.Black;
                    }

                    points = GetPoints(item, LL, networkStep);
                    // DrawLines after the fill also marks the outline pixels, so a sliver thinner
                    // than a cell still blocks at least its edge cells.
                    if (points.Length >= 2)
                    {
                        graphics.FillPolygon(brush, points);
                        graphics.DrawLines(pen, points);
                    }
                }
            }

            bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
            ImageLockMode.ReadOnly, bmp.PixelFormat);
        }

        /// <summary>
        /// Converts each vertex to a pixel and drops any point equal to the one before it, since
        /// neighbouring vertices often round to the same cell at coarse steps.
        /// </summary>
        private Point[] GetPoints(PPLineType poly, Coor cll, double networkStep)
        {
            var pLength = poly.Num;
            List<Point> points = new List<Point>();
            for (int i = 0; i < pLength; i++)
            {
                var pCoord = poly[i].C;
                Point outPoint = CoordToPoint(pCoord, cll, networkStep);
                if (points.Count > 0)
                {
                    if (points[points.Count - 1].X == outPoint.X)
                    {
                        if (points[points.Count - 1].Y == outPoint.Y)
                        {
                            continue;
                        }
                    }
                }
                points.Add(outPoint);
            }

            return points.ToArray();
        }

        private Point CoordToPoint(Coor coor, Coor cll, double networkStep)
        {
            var dy = coor.Y - cll.Y;
            var dx = coor.X - cll.X;

            // Math.Round uses banker's rounding here: 2.5 cells becomes 2 and 3.5 becomes 4.
            int y = (int)Math.Round((dy / networkStep));

            return new Point((int)Math.Round(dx / networkStep), y);
        }

        public bool IsAllowed(int x, int y)
        {
            // Any cell outside the bitmap, including the negative or one-past-the-end neighbours
            // at the edges, counts as not allowed.
            if (y >= 0 && y < bmpData.Height)
            {
                if (x >= 0 && x < bmpData.Width)
                {
                    // Format32bppRgb uses 4 bytes per pixel. The low (blue) byte is 0 for black and
                    // non-zero for white, and no other colours are drawn.
                    int pos = y * bmpData.Stride + x * 4;
                    var val = Marshal.ReadByte(bmpData.Scan0, pos);
                    return val>0;
                }
            }
            return false;
        }

        public void Dispose()
        {
            // Unlocking must come before disposing the bitmap that owns the locked buffer.
            bmp.UnlockBits(bmpData);
            bmp.Dispose();
        }


        #region Inner classes
        class PolyAreaComparer : IComparer<PPLineType>
        {
            /// <summary>
            /// Orders by absolute area, descending: for areas 50 and 10, Compare(10, 50) returns 1,
            /// so the 50 ring sorts first. Absolute values make ring orientation irrelevant.
            /// </summary>
            public int Compare(PPLineType x, PPLineType y)
            {
                var xArea = System.Math.Abs(x.GetArea());
                var yArea = System.Math.Abs(y.GetArea());

                if (xArea < yArea)
                {
                    return 1;
                }
                else if (xArea > yArea)
                {
                    return -1;
                }

                return 0;
            }
        }
        #endregion
    }
}
