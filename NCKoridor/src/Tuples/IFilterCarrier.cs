/*
 * Interface, with a fixed COM GUID, for objects holding a readable and replaceable corridor
 * filter.
 */
using System.Runtime.InteropServices;

namespace NCKoridor.Tuples
{
	[Guid("85F39965-2C08-4b48-BF26-7B7FED8F4D97")]
	public interface IFilterCarrier
	{
        BelraVel.Util.ICorridorFilter Filter
        {
            get;
            set;
        }
	}
}
