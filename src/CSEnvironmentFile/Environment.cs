/*
 * Holds an environment description that XmlSerializer writes as an <environment> element. Bounds
 * and flags become attributes, and each Layers entry becomes a repeated <layer> child element.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CSEnvironmentFile
{
    [XmlRoot("environment")]
    public class Environment
    {
        /// <summary>
        /// Starts with zero bounds, unchecked, an empty config path and an empty layer list.
        /// </summary>
        public Environment()
        {
            XMin = 0;
            XMax = 0;
            YMin = 0;
            YMax = 0;
            Checked = false;
            ConfigFile = string.Empty;
            Layers = new List<Layer>();
        }

        #region Public attributes

        [XmlAttribute("xmin")]
        public double XMin;

        [XmlAttribute("ymin")]
        public double YMin;

        [XmlAttribute("xmax")]
        public double XMax;

        [XmlAttribute("ymax")]
        public double YMax;

        [XmlAttribute("checked")]
        public bool Checked;

        [XmlAttribute("configfile")]
        public string ConfigFile;

        [XmlElement("layer")]
        public List<Layer> Layers;

        #endregion Public attributes

        #region Public Methods

        /// <summary>
        /// FileMode.Create replaces any existing file. Adding an empty prefix with an empty
        /// namespace keeps the serializer from writing its default xsi and xsd declarations on the
        /// root.
        /// </summary>
        public void ToFile(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Environment));
            FileStream stream = new FileStream(fileName, FileMode.Create);

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);

            serializer.Serialize(stream, this, ns);
            stream.Close();
        }

        #endregion Public Methods
    }
}
