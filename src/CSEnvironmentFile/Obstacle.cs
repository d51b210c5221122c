/*
 * Maps an obstacle element: a type string taken as written, and its point2d children kept in
 * document order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace CSEnvironmentFile
{
    public class Obstacle
    {
        [XmlAttribute("type")]
        public String Type;
        [XmlElement("point2d")]
        public List<Point2D> Points;

        public Obstacle()
        {
            Type = String.Empty;
            Points = new List<Point2D>();
        }
    }
}
