/*
 * Gathers weighted cost values for a route with its length and average and maximum slope, and
 * gives a read-only total. Each value has a name and a weight and can write itself to XML.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace BelraVel.Cost.CostValue
{
    [Guid("E01DFCD3-D14A-4aea-97A8-25A264EBDE6D")]
    public interface ICostValues
    {
        double Length { get; set; }
        double AvgSlope { get; set; }
        double MaxSlope { get; set; }
        double TotalCost { get; }

        void Add(ICostValue val);
        ICostValue GetItem(int index);
        int Count { get; }
        void Initialize(double unitCost);
    }

    public interface ICostValue
    {
        string Name { get; }
        double Weight { get; }
        double Cost { get; set; }

        void SaveToXml(XmlWriter writer);
    }
}
