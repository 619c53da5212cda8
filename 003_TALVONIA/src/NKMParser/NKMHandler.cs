using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TALVONIA.OpcodesResultData;

namespace TALVONIA.NKMParser
{
    /// <summary>
    /// The label file of a machine: its regulations and, per product type, its variables.
    /// </summary>
    [XmlRoot("Configurations")]
    public class Configurations
    {
        [XmlArrayItem("Regulation")]
        public List<Regulation> Regulations { get; set; } = new List<Regulation>();

        [XmlElement("Product")]
        public List<ProductVariables> Products { get; set; } = new List<ProductVariables>();
    }

    public class Regulation
    {
        [XmlAttribute]
        public int ReferenceId { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
    }

    public class ProductVariables
    {
        [XmlAttribute]
        public byte ProductType { get; set; }
        [XmlElement("Variable")]
        public List<VariableInfo> Variables { get; set; } = new List<VariableInfo>();
    }

    /// <summary>
    /// Reads a label file and answers the variable definitions of a product type from it.
    /// </summary>
    public class NKMHandler
    {
        public Configurations Configurations { get; private set; }

        public Configurations LabelFileParser(Stream XMLstream)
        {
            Configurations = (Configurations)new XmlSerializer(typeof(Configurations)).Deserialize(XMLstream);
            return Configurations;
        }

        public List<VariableInfo> GetVariableInformation(byte productType)
        {
            return Configurations?.Products.Where(i => i.ProductType == productType).SelectMany(i => i.Variables).ToList() ?? new List<VariableInfo>();
        }
    }
}
