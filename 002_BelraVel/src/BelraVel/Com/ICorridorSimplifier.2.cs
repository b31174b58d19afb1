using System;
using System.Runtime.InteropServices;
using Sylarel.Interop.NcApi;

namespace BelraVel.Com
{
    [Guid("80e4b3c1-0165-49da-9e62-af4628aa3940")]
    public interface ICorridorSimplifier
    {          
        /// <summary>
        /// Returns a simplified collection for the given elements.
        /// </summary>
        ISylarelObjectCollection Simplify(ISylarelObjectCollection elements);
    }
}
