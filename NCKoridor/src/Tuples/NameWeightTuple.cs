/*
 * Pairs a layer name with a weight and an id, and can parse the name and weight back out of an
 * underscore-separated layer name whose last part is the weight.
 */
using System.Text;

namespace NCKoridor.Tuples
{
    internal class NameWeightTuple
    {
        public string Name { get; set; }

        public double Weight { get; set; }

        public int Id { get; set; }

        public override string ToString()
        {
            return Name + "_" + Weight.ToString();
        }

        public NameWeightTuple(int id, string layerName, double weight)
        {
            Id = id;
            Name = layerName;
            Weight = weight;
        }

        public NameWeightTuple(int id, string layerCompleteName)
        {
            // Example: "a_b_road_x_3" splits into a, b, road, x and 3, giving the name "road_x"
            // and the weight 3; the first two parts are always dropped.
            var splitted = layerCompleteName.Split(new[] { '_' }, System.StringSplitOptions.RemoveEmptyEntries);
            double w;
            // If the last part does not parse, Weight stays 0, but that part is still left out of
            // the name.
            if (double.TryParse(splitted[splitted.Length - 1], out w))
                Weight = w;

            var l = splitted.Length;

            var sb = new StringBuilder();
            // Fewer than three parts throws IndexOutOfRangeException here.
            sb.Append(splitted[2]);

            for (var i = 3; i < l - 1; ++i)
            {
                sb.Append("_");
                sb.Append(splitted[i]);
            }

            Name = sb.ToString();
            Id = id;
        }
    }
}
