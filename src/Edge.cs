/*
 * An undirected segment: equality ignores endpoint order, and the endpoint sum hashes both orders
 * alike, so an Edge can key the edge counts.
 */
using UnityEngine;

public class Edge
{
    public Vector3 v1;
    public Vector3 v2;

    public Edge(Vector3 v1, Vector3 v2)
    {
        this.v1 = v1;
        this.v2 = v2;
    }

    public override bool Equals(object obj)
    {
        return this == (Edge)obj;
    }

    public override int GetHashCode()
    {
        return (v1 + v2).GetHashCode();
    }

    public static bool operator ==(Edge x, Edge y)
    {
        return ((x.v1 == y.v1 && x.v2 == y.v2) || (x.v1 == y.v2 && x.v2 == y.v1));
    }

    public static bool operator !=(Edge x, Edge y)
    {
        return !(x == y);
    }
}
