/*
 * Collects named object collections and named strings, then writes them as one XML element named
 * by the header, for example to compare search inputs by hashing the text.
 */
namespace BelraVel.Com
{
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using BelraVel.Util;
    using Sylarel.Interop.NcApi;
    using Sylarel.Interop.NMath;

    public class CorridorMetaData : ICorridorMetaData
    {
        /// <summary>
        /// Named collections; Serialize writes each one's objects as Piece elements.
        /// </summary>
        private IDictionary<string, ISylarelObjectCollection> items;

        /// <summary>
        /// Named text values, written as simple elements after the collections.
        /// </summary>
        private IDictionary<string, string> stringItems;

        private string header;

        public CorridorMetaData(string header)
        {
            this.items = new Dictionary<string, ISylarelObjectCollection>();
            this.stringItems = new Dictionary<string, string>();
            this.header = header;
        }

        /// <summary>
        /// Adding an existing key replaces its value instead of throwing.
        /// </summary>
        public void AddItem(string key, ISylarelObjectCollection val)
        {
            if (this.items.ContainsKey(key))
            {
                this.items.Remove(key);
            }

            this.items.Add(key, val);
        }

        /// <summary>
        /// Builds the XML in a StringBuilder. Each collection becomes an element whose Piece
        /// children hold the PName and space-separated coordinate text, followed by the strings and
        /// the ProjectPath.
        /// </summary>
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(sb, Statics.DefaultWriterSettings))
            {
                xml.WriteStartElement(this.header);
                foreach (string key in this.items.Keys)
                {
                    ISylarelObjectCollection collection = this.items[key];
                    xml.WriteStartElement(key);
                    int numElem = collection.NumElem;
                    if (numElem > 0)
                    {
                        SylarelObjectEx netObj = SylarelObjectEx.CreateNew();
                        for (int i = 0; i < numElem; i++)
                        {
                            collection.Get(i, ref netObj);
                            xml.WriteStartElement("Piece");
                            xml.WriteElementString("PName", netObj.O.Point.PName);
                            xml.WriteStartElement("Coordinates");
                            for (int j = 0; j < netObj.P.Num; j++)
                            {
                                GCoor node = netObj.P[j];
                                // Coordinates are written raw, so the converted text is not
                                // escaped.
                                xml.WriteRaw(
                                    CorridorUtil.Instance.ConvertToString(
                                        new Coor3D(node.C.X, node.C.Y, node.Z)));
                                xml.WriteRaw(" ");
                            }

                            xml.WriteEndElement();
                            xml.WriteEndElement();
                        }
                    }

                    xml.WriteEndElement();
                }

                foreach (string stringKey in this.stringItems.Keys)
                {
                    xml.WriteElementString(stringKey, this.stringItems[stringKey]);
                }

                // The project path is always included, so equal inputs from different projects
                // serialize differently.
                xml.WriteElementString("ProjectPath", CorridorUtil.Instance.GetNczPath());

                xml.WriteEndElement();
                xml.Close();
            }

            return sb.ToString();
        }

        public void AddString(string key, string val)
        {
            if (this.stringItems.ContainsKey(key))
            {
                this.stringItems.Remove(key);
            }

            this.stringItems.Add(key, val);
        }

        public void Clear()
        {
            this.items.Clear();
            this.stringItems.Clear();
        }
    }
}
