/*
 * Read-only holder for the inputs of a DorneVo analysis: a filter carrier, the AraziModeli
 * geo-function, and four object collections for border, special, prohibited and constant-height
 * items. The constructor stores each argument as given, and get-only properties expose them to
 * code that takes an IDorneVoAnalysisParameters. The references cannot be swapped after
 * construction, but the collections they point to are not copied.
 */
using Sylarel;
using Sylarel.Interop;
using Sylarel.Interop.NcApi;

namespace NCKoridor.Workflow.Operators
{
    public class DorneVoAnalysisParameters : IDorneVoAnalysisParameters
    {
        private NCKoridor.Tuples.IFilterCarrier _filterCarrier = null;
        private Sylarel.GeoFunction.ISylarelGeoFunction _araziModeli = null;
        private ISylarelObjectCollection _borderItems = null;
        private ISylarelObjectCollection _specialItems = null;
        private ISylarelObjectCollection _prohibitedAreas = null;
        private ISylarelObjectCollection _constHeightItems = null;

        public DorneVoAnalysisParameters(
            NCKoridor.Tuples.IFilterCarrier filterCarrier,
            Sylarel.GeoFunction.ISylarelGeoFunction araziModeli,
            ISylarelObjectCollection borderCollection,
            ISylarelObjectCollection specialItems,
            ISylarelObjectCollection prohibitedAreas,
            ISylarelObjectCollection constHeightItems)
        {
            // No argument is checked for null; a null is stored and returned unchanged by the
            // matching property.
            _filterCarrier = filterCarrier;
            _araziModeli = araziModeli;
            // The constructor's borderCollection parameter is exposed as BorderItems.
            _borderItems = borderCollection;
            _specialItems = specialItems;
            _prohibitedAreas = prohibitedAreas;
            _constHeightItems = constHeightItems;
        }

        public NCKoridor.Tuples.IFilterCarrier FilterCarrier { get { return _filterCarrier; } }
        public Sylarel.GeoFunction.ISylarelGeoFunction AraziModeli { get { return _araziModeli; } }
        public ISylarelObjectCollection BorderItems { get { return _borderItems; } }
        public ISylarelObjectCollection SpecialItems { get { return _specialItems; } }
        public ISylarelObjectCollection ProhibitedAreas { get { return _prohibitedAreas; } }
        public ISylarelObjectCollection ConstHeightItems { get { return _constHeightItems; } }
    }
}
