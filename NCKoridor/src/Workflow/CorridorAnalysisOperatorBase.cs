/*
 * Supplies the identity and appearance shared by the corridor-analysis operators that derive from
 * it. ProviderGUID always reports the provider's constant. GUID falls back to the concrete type's
 * full name when unset. The UI style is built lazily on first read from two static default colors,
 * and assigning Style or GUID replaces these defaults.
 */
using System;
using System.ComponentModel.Design;

using Sylarel;
using Sylarel.Workflow;

namespace NCKoridor.Workflow
{
    public abstract class CorridorAnalysisOperatorBase : SylarelOperator
    {
        #region Data Type Constants

        /// <summary>
        /// Internal identifier strings, so operators in this assembly share one spelling of these
        /// data type names instead of repeating the literals.
        /// </summary>
        internal const string SYLAREL_GEOFUNCTION_DATATYPE = "Sylarel.GeoFunction.ISylarelGeoFunction";
        internal const string SYLAREL_SPATIAL_TABLE_DATATYPE = "413c145c-8ec8-4efb-8abb-bf8d67284dc9";

        #endregion // Data Type Constants

        private string _version = "1.0.0.0";
        private string _guid = String.Empty;

        private Sylarel.Workflow.ISylarelOperatorUIStyle _style = null;
        public override Sylarel.Workflow.ISylarelOperatorUIStyle Style
        {
            get
            {
                // The default style is built only on the first get when none has been set;
                // assigning null makes the next get build a fresh default.
                return _style ?? (_style = CreateDefaultStyle());
            }
            set
            {
                _style = value;
            }
        }

        #region Property Implementations for Derived Classes

        /// <summary>
        /// The provider's _Guid ties operators to their provider. The setter ignores any value.
        /// </summary>
        public override string ProviderGUID
        {
            get
            {
                return CorridorAnalysisOperatorProvider._Guid;
            }
            set
            { }
        }

        /// <summary>
        /// Operator version property.
        /// </summary>
        public override string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// Operator Guid property. 
        /// </summary>
        public override string GUID
        {
            get 
            {
                if (String.IsNullOrEmpty(_guid))
                {
                    // A null or empty GUID is replaced by the runtime type's full name, so each
                    // derived class gets its own default, e.g.
                    // NCKoridor.Workflow.Operators.CostCalculatorOperator; setting it back to
                    // empty restores that default.
                    _guid = GetType().FullName;
                }
                return _guid;
            }
            set { _guid = value; }
        }

        #endregion // Property Implementations for Derived Classes

        #region Style Configuration for Derived Classes

        private static System.Drawing.Color _defaultIconColor = System.Drawing.Color.Empty;
        public static System.Drawing.Color DefaultIconColor
        {
            get
            {
                // Color.Empty marks the not-yet-initialized state; the first read stores
                // DarkTurquoise, and since nothing else assigns this private field, every later
                // read returns that same value.
                if (_defaultIconColor.IsEmpty)
                {
                    _defaultIconColor = System.Drawing.Color.DarkTurquoise;
                }
                return _defaultIconColor;
            }
        }

        private static System.Drawing.Color _defaultBackColor = System.Drawing.Color.Empty;
        public static System.Drawing.Color DefaultBackColor
        {
            get
            {
                if (_defaultBackColor.IsEmpty)
                {
                    _defaultBackColor = System.Drawing.Color.BlanchedAlmond;
                }
                return _defaultBackColor;
            }
        }

        private Sylarel.Workflow.ISylarelOperatorUIStyle CreateDefaultStyle()
        {
            System.Drawing.Color iconColor = DefaultIconColor;
            System.Drawing.Color backColor = DefaultBackColor;

            // The category path is empty and the icon color comes from the static default.
            Sylarel.Workflow.ISylarelOperatorUIStyle style = Sylarel.Workflow.SylarelWorkflowFactory._Create_ISylarelOperatorUIStyle_OperatorStyle(
                    String.Empty,           // String.CategoryPath
                    iconColor );      // Color.IconColor
            // Colors are stored as ARGB integers; the foreground is fixed black while the
            // background uses the static default.
            style.ForeColor = System.Drawing.Color.Black.ToArgb();
            style.BackColor = backColor.ToArgb();

            return style;
        }

        #endregion // Style Configuration for Derived Classes
    }
}
