/*
 * Maps a geometry element: its border attribute, plus each obstacle and walkablearea child
 * appended in document order. Missing attributes and elements leave false and empty lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace CSEnvironmentFile
{
    public class Geometry
    {
        [XmlAttribute("border")]
        public bool Border;
        [XmlElement("obstacle")]
        public List<Obstacle> Obstacles;
        [XmlElement("walkablearea")]
        public List<WalkableArea> WalkableAreas;

        public Geometry()
        {
            Border = false;
            Obstacles = new List<Obstacle>();
            WalkableAreas = new List<WalkableArea>();
        }
    }
}
