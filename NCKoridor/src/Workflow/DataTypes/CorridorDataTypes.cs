/*
 * Creates the data type descriptor for the corridor analysis parameters on the first read of
 * CorridorParameters, caches it in a static field and returns that same instance on every later
 * read.
 */
using Sylarel.Workflow;

namespace NCKoridor.Workflow.DataTypes
{
    class CorridorDataTypes
    {
        private static ISylarelDataType _corridorParameters;
        internal static ISylarelDataType CorridorParameters
        {
            get
            {
                if (_corridorParameters == null)
                {
                    _corridorParameters = SylarelWorkflowFactory._Create_ISylarelDataType("IDorneVoParameters", "1.0.0", null);
                }
                return _corridorParameters;
            }
        }
    }
}
