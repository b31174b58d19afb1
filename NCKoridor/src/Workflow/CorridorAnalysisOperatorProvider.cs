/*
 * Groups the three corridor operators and the corridor-parameter data type under one provider
 * GUID, which CorridorAnalysisOperatorBase returns as ProviderGUID for its derived operators. Both
 * collections are created on first access and then reused.
 */
using System;

using Sylarel.Workflow;

namespace NCKoridor.Workflow
{
    public class CorridorAnalysisOperatorProvider : ISylarelOperatorProvider
    {
        public String Caption
        {
            // The caption is whatever ml_string returns for key 96 and the Turkish text passed
            // with it.
            get { return MultiLang.ml.ml_string(96, "Koridor Analizi Operatörleri"); }
        }

        /// <summary>
        /// Internal so the operator base class can read this same constant; changing it changes
        /// ProviderGUID for every operator deriving from that base.
        /// </summary>
        internal const String _Guid = "BelraVel.CorridorAnalysisOperatorProvider";
        public String GUID
        {
            get { return _Guid; }
        }

        private ISylarelOperatorCollection _operators = null;
        public ISylarelOperatorCollection Operators
        {
            get
            {
                if (_operators == null)
                {
                    _operators = SylarelWorkflowFactory._Create_ISylarelOperatorCollection();
                    // Operators are added in this order once per provider instance, and later
                    // reads return the same instances.
                    _operators.Add(new NCKoridor.Workflow.Operators.PrepareCorridorParametersOperator());
                    _operators.Add(new NCKoridor.Workflow.Operators.CorridorFinderOperator());
                    _operators.Add(new NCKoridor.Workflow.Operators.CostCalculatorOperator());
                }
                return _operators;
            }
        }

        private ISylarelDataTypeCollection _dataTypes = null;
        public ISylarelDataTypeCollection DataTypes
        {
            get
            {
                if (_dataTypes == null)
                {
                    _dataTypes = SylarelWorkflowFactory._Create_ISylarelDataTypeCollection();
                    _dataTypes.Add(NCKoridor.Workflow.DataTypes.CorridorDataTypes.CorridorParameters);
                }
                return _dataTypes;
            }
        }
    }
}
