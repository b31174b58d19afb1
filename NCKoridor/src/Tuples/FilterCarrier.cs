/*
 * Carries a corridor filter that is created on demand: reading Filter while none is set builds a
 * new CorridorFilter and keeps it for later reads.
 */
using BelraVel.Util;


namespace NCKoridor.Tuples
{
    public class FilterCarrier : IFilterCarrier
    {
        private ICorridorFilter _filter;

        public ICorridorFilter Filter
        {
            get
            {
                if (_filter == null)
                {
                    _filter = new CorridorFilter();
                }

                return _filter;
            }
            // Assigning null is allowed; the next read then creates a fresh CorridorFilter.
            set { _filter = value; }
        }
    }
}
