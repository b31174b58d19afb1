/*
 * Get-only inputs for an analysis operator: a filter carrier, a geo function exposed as
 * AraziModeli, and four object collections for border, special, prohibited-area and
 * constant-height items.
 */
using NCKoridor.Tuples;
using Sylarel.GeoFunction;
using Sylarel.Interop.NcApi;

namespace NCKoridor.Workflow.Operators
{
    interface IDorneVoAnalysisParameters
    {
        IFilterCarrier FilterCarrier
        {
            get;
        }

        ISylarelGeoFunction AraziModeli
        {
            get;
        }

        ISylarelObjectCollection BorderItems
        {
            get;
        }

        ISylarelObjectCollection SpecialItems
        {
            get;
        }

        ISylarelObjectCollection ProhibitedAreas
        {
            get;
        }

        ISylarelObjectCollection ConstHeightItems
        {
            get;
        }
    }
}
