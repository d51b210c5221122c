/*
 * Maps one layer element of the environment XML to a name, an id, x and y bounds, a z value and
 * its geometry children. The constructor's defaults remain for any attribute the XML omits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace CSEnvironmentFile
{
    public class Layer
    {
        [XmlAttribute("name")]
        public String Name;
        [XmlAttribute("id")]
        public int ID;
        [XmlAttribute("xmin")]
        public double XMin;
        [XmlAttribute("ymin")]
        public double YMin;
        [XmlAttribute("xmax")]
        public double XMax;
        [XmlAttribute("ymax")]
        public double YMax;
        [XmlAttribute("z")]
        public double Z;
        /// <summary>
        /// Each geometry child element becomes one entry, kept in document order.
        /// </summary>
        [XmlElement("geometry")]
        public List<Geometry> Geometries;

        public Layer()
        {
            Name = String.Empty;
            ID = 0;
            XMin = 0;
            YMin = 0;
            XMax = 0;
            YMax = 0;
            Z = 0;
            Geometries = new List<Geometry>();
        }
    }
}
