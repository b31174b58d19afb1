using System;
using System.Collections.Generic;
using BelraVel.Util;
using NetworkDataStructure;
using System.Collections;

namespace BelraVel.Analysis
{
    public interface IAnalyzer : IDisposable
    {

        /// <summary>
        /// A two-way element (oneWay false) adds a record in each direction.
        /// </summary>
        void AddGridElement(uint startX, uint startY, uint endX, uint endY, float cost, bool oneWay);

        /// <summary>
        /// Must be called after the last AddGridElement and before any path search.
        /// </summary>
        void DoneAdding();

        /// <summary>
        /// k is the number of alternatives to find, and advancementRatio is passed on to the
        /// search.
        /// </summary>
        IEnumerable GetKShortestPath(uint startX, uint startY, uint endX, uint endY, int k, double advancementRatio);

        uint ElementCount { get ; }
    }
}
