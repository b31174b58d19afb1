using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using BelraVel.Cost;

namespace BelraVel.Util
{
    /// <summary>
    /// Implementation of ICorridorFilter interface. Holds corridor calculation parameters. 
    /// </summary>
    public class CorridorFilter : ICorridorFilter
    {
        /// <summary>
        /// Cost components collection.
        /// </summary>
        private List<ICostComponent> costComponents;
        /// <summary>
        /// Name of xml tag of DefaultUnitCost of this instance.
        /// </summary>
        private const string UnitCostTag = "UnitCost";
        /// <summary>
        /// Name of xml tag of FavorSpecials of this instance.
        /// </summary>
        private const string FavorSpecialTag = "FavorSpecials";
        /// <summary>
        /// Name of xml tag of AlternativeCount of this instance.
        /// </summary>
        private const string AlternativeCountTag = "AlternativeCount";
        /// <summary>
        /// Name of xml tag of UniquenessOfAlternatives of this instance.
        /// </summary>
        private const string UniquenessOfAlternativesTag = "UniquenessOfAlternatives";
        /// <summary>
        /// Name of xml tag of Resolution of this instance.
        /// </summary>
        private const string ResolutionTag = "Resolution";

        /// <summary>
        /// True to use favor datum... Currently has no use.
        /// </summary>
        public bool FavorSpecials
        {
            get;
            set;
        }
        /// <summary>
        /// Default unit cost to be used by components that do not have any specified cost.
        /// </summary>
        public double DefaultUnitCost
        {
            get;
            set;
        }
        /// <summary>
        /// Number of pixel columns. Deprecated.
        /// </summary>
        public int ResolutionX
        {
            get;
            set;
        }
        /// <summary>
        /// Number of pixel rows. Deprecated.
        /// </summary>
        public int ResolutionY
        {
            get;
            set;
        }
        /// <summary>
        /// Selected number of alternatives. Must be between (including ) 1 and 4. Defaults to 3.
        /// </summary>
        public uint AlternativeCount
        {
            get;
            set;
        }
        /// <summary>
        /// Selected resolution. A finer grained resolution will take a longer time to compute.
        /// </summary>
        public Resolution Resolution
        {
            get;
            set;
        }
        /// <summary>
        /// Two alternative corridors must be at least this much unique to each other.
        /// </summary>
        public double UniquenessOfAlternatives
        {
            get;
            set;
        }
        /// <summary>
        /// Cost components list.Defaults to empty list.
        /// </summary>
        private List<ICostComponent> CostComponents
        {
            get {
                // Created lazily, so the constructor setting null still leaves an empty list on
                // first access.
                if (costComponents==null)
                {
                    costComponents = new List<ICostComponent>();
                }
                return costComponents;
            }
            set {
                costComponents = value;
            }

        }

        /// <summary>
        /// Add cost component to this corridor filter.
        /// </summary>
        /// <param name="component"></param>
        public void AddComponent(ICostComponent component)
        {
            if (component!=null )
            {
                CostComponents.Add(component);
            }
        }
        /// <summary>
        /// Remove cost component from this corridor filter.
        /// </summary>
        /// <param name="component"></param>
        public void RemoveComponent(ICostComponent component )
        {
            if (CostComponents != null)
            {
                for (int i = 0; i < CostComponents.Count; i++)
                {
                    // Components are matched by Name, not by reference, and only the first match
                    // is removed. A null component throws here.
                    if (CostComponents[i].Name == component.Name )
                    {
                            CostComponents.RemoveAt(i);
                            return;
                    }
                }
            }
       
           
        }
        /// <summary>
        /// Get cost component at specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ICostComponent GetComponent(int index)
        {
           // A negative index is not rejected here, so the list indexer throws instead.
           if (CostComponents != null && CostComponents.Count >index)
	        {
		        return CostComponents[index];
	        }
            throw new Exception("index is out of range");
        }
        /// <summary>
        /// Count of cost components.
        /// </summary>
        public int ComponentCount
        {
            get {
                if (CostComponents == null ) return 0;
                return CostComponents.Count ;
            }
        }
        /// <summary>
        /// Remove all cost components.
        /// </summary>
        public void ClearComponents()
        {
            if (CostComponents != null)
            {
                CostComponents.Clear();
            }
        }

        /// <summary>
        /// Create new instance with default values.
        /// </summary>
        public CorridorFilter()
        {
            FavorSpecials = true;
            DefaultUnitCost = 1;
            ResolutionX = -1;
            ResolutionY = -1;
            AlternativeCount = 3;
            Resolution = Resolution.Least;
            UniquenessOfAlternatives = 1.1;
            CostComponents = null;
        }
        /// <summary>
        /// Load from specified xml string.
        /// </summary>
        /// <param name="xml"></param>
        public void LoadFromXML(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // External entity resolution is disabled for the loaded string.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // Documents not owned by "NcKoridor" are ignored and the current settings are left
            // unchanged.
            if (doc.DocumentElement.Attributes["NCOwner"] == null 
                || doc.DocumentElement.Attributes["NCOwner"].Value == null 
                || doc.DocumentElement.Attributes["NCOwner"].Value != "NcKoridor" )
            {
                return; //not interested
            }
            // This throws if the NCData element is absent, because only the inner lookup is
            // null-checked.
            if (doc.DocumentElement["NCData"]["CorridorConfiguration"] == null )
            {
                return; //no info provided
            }
            XmlElement ele = doc.DocumentElement["NCData"]["CorridorConfiguration"];
            if (ele[UnitCostTag ] != null)
            {
                // Numbers are parsed with the US culture to match how SaveToXML writes them.
                DefaultUnitCost =  Convert.ToDouble(ele[UnitCostTag].InnerText, Statics.UsCulture);
            }
            if (ele[FavorSpecialTag ] != null)
            {
                FavorSpecials  = Convert.ToBoolean(ele[FavorSpecialTag].InnerText);
            }
            if (ele[AlternativeCountTag] != null)
            {
                AlternativeCount = Convert.ToUInt32(ele[AlternativeCountTag].InnerText);
            }
            if (ele[UniquenessOfAlternativesTag] != null)
            {
                UniquenessOfAlternatives = Convert.ToDouble(ele[UniquenessOfAlternativesTag].InnerText, Statics.UsCulture);
            }
            if (ele[ResolutionTag] != null)
            {
                // Enum names are parsed ignoring case. An unknown name throws.
                Resolution = (Resolution)Enum.Parse(typeof(Resolution), ele[ResolutionTag].InnerText, true);
            }
            // Existing components are replaced only for a recognised document, even one without a
            // CostComponents element.
            CostComponents.Clear();
            if (ele["CostComponents"] != null)
            {
                foreach (var item in ele["CostComponents"].ChildNodes)
                {
                    // Every child is cast to XmlElement. A text or comment child node throws.
                    ICostComponent component = CostComponent.LoadFromXml(((XmlElement)item).OuterXml, true);
                    AddComponent(component);
                }
            }
            //hande not 100% weights
            double totalWeight = 0;
            double totalLayerWeight = 0;
            int layerCount = 0;
            for (int i = 0; i < ComponentCount; i++)
            {
                var component = GetComponent(i);
                if (component.SourceType == CostComponentSourceType.SylarelLayer)
                {
                    layerCount++;
                    totalLayerWeight += component.Weight;
                }
                totalWeight += component.Weight;
            }

            if (totalWeight<100 )
            {
                double missingWeight = 100 - totalWeight;
                double nonLayerWeight =totalWeight-totalLayerWeight;
                // When every weight comes from SylarelLayer components, the whole shortfall goes to
                // the first Elevation component. If none exists, nothing changes.
                if (nonLayerWeight == 0)
                {
                    for (int i = 0; i < ComponentCount ; i++)
                    {
                        var component = GetComponent(i);
                        if (component.SourceType == CostComponentSourceType.Elevation)
                        {
                            component.ChangeWeight(component .Weight + missingWeight );
                            break;
                        }
                    }
                }
                else
	            {
                    for (int i = 0; i < ComponentCount ; i++)
                    {
                        var component = GetComponent(i);
                        if (component.SourceType != CostComponentSourceType.SylarelLayer)
                        {
                            // The shortfall is shared among non-layer components in proportion to
                            // their weight. Example: weights 30 and 10 with 60 missing become
                            // 30+45=75 and 10+15=25.
                            component.ChangeWeight(component.Weight + (component.Weight / nonLayerWeight * missingWeight));
                        }
                    }
		        }
            }
        }
        /// <summary>
        /// Convert this instance to xml document.
        /// </summary>
        /// <returns></returns>
        public string SaveToXML()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xmlw = XmlWriter.Create(sb, Statics.DefaultWriterSettings))
            {
                xmlw.WriteStartElement("NCXML");
                xmlw.WriteAttributeString("NCOwner", "NcKoridor");

                xmlw.WriteStartElement("NCData");
                xmlw.WriteStartElement("CorridorConfiguration");

                // Number formats use the US culture so LoadFromXML can read them back. The element
                // order matches the names LoadFromXML looks up.
                xmlw.WriteElementString(UnitCostTag, DefaultUnitCost.ToString(Statics.UsCulture));
                xmlw.WriteElementString(FavorSpecialTag, FavorSpecials.ToString());
                xmlw.WriteElementString(AlternativeCountTag, AlternativeCount.ToString());
                xmlw.WriteElementString(UniquenessOfAlternativesTag, UniquenessOfAlternatives.ToString(Statics.UsCulture));
                xmlw.WriteElementString(ResolutionTag, Resolution.ToString());

                xmlw.WriteStartElement("CostComponents");
                // Every component is cast to CostComponent. Another ICostComponent implementation
                // throws here.
                foreach (CostComponent item in CostComponents)
                {
                    item.SaveToXml(xmlw);
                }
                xmlw.WriteEndElement();

                xmlw.WriteEndElement();
                xmlw.WriteEndElement();
                xmlw.WriteEndElement();
            }
            return sb.ToString();
        }
    }
    
}
