using Sylarel.Topology.Geometries;

namespace LinearRegression
{
    /// <summary>
    /// Collects route points and straightens them into a line by regression.
    /// </summary>
    public interface ILinearRegression
    {
        void Add(Coordinate coordinate);

        int Count { get; }

        void Clear();

        /// <summary>
        /// The straightened line from the first collected point to the last.
        /// </summary>
        LineString GetResult();
    }
}
