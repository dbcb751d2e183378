/*
 * Carries one outline entry for XML serialization: the type is written as an outlineinf element
 * and each property as an attribute. Two C# property names differ from their XML attribute names.
 */
using System;

using System.Xml.Serialization;


namespace sealClient.pojo
{
    [Serializable]
    [XmlType(TypeName = "outlineinf")]
    public class OutlineInfoEntity
    {
        [XmlAttribute("name")]
        public string name
        {
            set;
            get;
        }

        [XmlAttribute("id")]
        public string id
        {
            set;
            get;
        }

        /// <summary>
        /// pId reads and writes the lowercase pid attribute.
        /// </summary>
        [XmlAttribute("pid")]
        public string pId
        {
            set;
            get;
        }

        /// <summary>
        /// Like the other int properties, level holds 0 when never set.
        /// </summary>
        [XmlAttribute("level")]
        public int level
        {
            set;
            get;
        }
        
        [XmlAttribute("expand")]
        public string expand
        {
            set;
            get;
        }

        /// <summary>
        /// The property gto maps to the attribute goto, which cannot be a plain C# identifier.
        /// </summary>
        [XmlAttribute("goto")]
        public string gto
        {
            set;
            get;
        }

        [XmlAttribute("pos")]
        public string pos
        {
            set;
            get;
        }

        [XmlAttribute("pageNumber")]
        public int pageNumber
        {
            set;
            get;
        }

        [XmlAttribute("left")]
        public int left
        {
            set;
            get;
        }

        [XmlAttribute("top")]
        public int top
        {
            set;
            get;
        }
        [XmlAttribute("zoom")]
        public int zoom
        {
            set;
            get;
        }
    }
}
