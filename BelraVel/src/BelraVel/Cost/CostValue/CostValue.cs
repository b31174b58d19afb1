/*
 * Holds one named cost component with its weight and cost. It writes the component to XML as a
 * Component element with a Name attribute followed by Weight and Cost elements, formatting both
 * numbers through Util.Statics.UsCulture rather than the current culture.
 */
using BelraVel.Util.Exceptions;
using System.Xml;

namespace BelraVel.Cost.CostValue {
    public class CostValue: ICostValue {
        public CostValue(string name, double weight, double cost) {
            this.Name = name;
            this.Weight = weight;
            this.Cost = cost;
        }

        #region ICostValue Interface Method and Property Implementations

        public string Name {
            get;
            private set;
        }

        public double Weight {
            get;
            private set;
        }

        /// <summary>
        /// Unlike Name and Weight, Cost stays settable after construction; CostValues.Add adds into
        /// it when components share a name.
        /// </summary>
        public double Cost {
            get;
            set;
        }

        public void SaveToXml(XmlWriter writer) {
            writer.WriteStartElement("Component");
                writer.WriteAttributeString("Name", this.Name);
                writer.WriteElementString("Weight", this.Weight.ToString(Util.Statics.UsCulture));
                writer.WriteElementString("Cost", this.Cost.ToString(Util.Statics.UsCulture));
            writer.WriteEndElement();
        }
        #endregion
    }
}
