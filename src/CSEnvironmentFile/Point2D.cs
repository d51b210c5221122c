/*
 * Maps a point2d element's x and y attributes to doubles; absent attributes stay 0.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace CSEnvironmentFile
{
    public class Point2D
    {
        [XmlAttribute("x")]
        public double X;
        [XmlAttribute("y")]
        public double Y;

        public Point2D()
        {
            X = 0;
            Y = 0;
        }
    }
}
