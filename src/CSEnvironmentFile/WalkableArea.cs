/*
 * Maps a walkablearea element to its point2d children, read into the list in document order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace CSEnvironmentFile
{
    public class WalkableArea
    {
        [XmlElement("point2d")]
        public List<Point2D> Points;

        public WalkableArea()
        {
            Points = new List<Point2D>();
        }
    }
}
