/*
 * Declares an empty type with no members, outside the CSEnvironmentFile namespace.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Opening 
{
}
