/*
 * Finds the lane nearest a point, or the lanes around it, through a three-dimensional k-d tree
 * over lane sample points. The constructor builds the tree once by recursive median splits that
 * cycle through x, y and z, and each node keeps one entry and its split value. A query walks down
 * to the half that holds the point, offers each visited entry to a search-result object on the way
 * back up, and lets that object decide whether the other half must be walked too. Several entries
 * may name the same lane.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RoadKDTree
{
	public RoadKDTreeNode root;
	
	private RoadKDTreeEntryXComparer xComparer;
	private RoadKDTreeEntryYComparer yComparer;
	private RoadKDTreeEntryZComparer zComparer;
	
	/// <summary>
	/// The first split sorts the caller's own list by x, so its order changes; an empty list leaves
	/// root null.
	/// </summary>
	public RoadKDTree(List<RoadKDTreeEntry> pointset)
	{
		xComparer = new RoadKDTreeEntryXComparer();
		yComparer = new RoadKDTreeEntryYComparer();
		zComparer = new RoadKDTreeEntryZComparer();
		
		if(pointset.Count == 0) 
		{
			root = null;
		}
		else
		{
			root = this.BuildTree(0, pointset);
		}
	}
	
	/// <summary>
	/// All search state lives in the fresh result object, so one query leaves nothing behind for
	/// the next.
	/// </summary>
	public Lane NearestNeighbour(Vector3 point)
	{
		var searchResult = new NNSearchResult();
		Search(0, point, root, searchResult);
		return searchResult.LaneLocation;
	}
	
	public Lane NearestNeighbour(Vector3 point, VehicleTypes VehicleType)
	{
		var searchResult = new NNSearchResult();
		Search(0, point, root, searchResult, VehicleType);
		return searchResult.LaneLocation;
	}
	
	/// <summary>
	/// The range goes only to the result object, which decides what to keep and supplies the
	/// returned list; the tree walk is the same as for the nearest search.
	/// </summary>
	public List<Lane> RangeSearch(Vector3 point, float range)
	{
		var searchResult = new RangeSearchResult(range);
		Search(0, point, root, searchResult);
		return searchResult.LaneLocations;
	}
	
	public List<Lane> RangeSearch(Vector3 point, float range, VehicleTypes VehicleType)
	{
		var searchResult = new RangeSearchResult(range);
		Search(0, point, root, searchResult, VehicleType);
		return searchResult.LaneLocations;
	}

	/// <summary>
	/// The split axis comes from node.Type, not from depth, which is only passed along. A leaf only
	/// offers its entry. An inner node first searches the side that holds the query, then offers
	/// its own entry, then passes dist, the signed offset of the query from the node's split plane,
	/// to NeedSearchOtherTree. Example: an X node at x=10 and a query at x=4 give val 4 &lt; median
	/// 10, Side1 first, and dist -6.
	/// </summary>
	private void Search(int depth, Vector3 point, RoadKDTreeNode node, KDSearchResult searchResult)
	{
		// An empty tree has no root, and so nothing to offer.
		if(node == null)
		{
			return;
		}
		
		bool first;
		float val = 0;
		float dist = Single.MaxValue;
		
		switch(node.Type)
		{
		case RoadKDTreeNodeType.X:
			val = point.x;
			dist = point.x-node.Entry.Point.x;
			break;
		case RoadKDTreeNodeType.Y:
			val = point.y;
			dist = point.y-node.Entry.Point.y;
			break;
		case RoadKDTreeNodeType.Z:
			val = point.z;
			dist = point.z-node.Entry.Point.z;
			break;
		case RoadKDTreeNodeType.Leaf:
			searchResult.ProcessLocation(point, node.Entry.LaneInRoadnet);
			return;
		}
		
		// A value equal to the median goes to Side2, although entries with that same coordinate
		// can also sit in Side1.
		if(val < node.Median)
		{
			first = true;
			if(node.Side1 != null)
			{
				Search(depth+1, point, node.Side1, searchResult);
			}
		}
		else
		{
			first = false;
			if(node.Side2 != null)
			{
				Search(depth+1, point, node.Side2, searchResult);
			}
		}
		
		searchResult.ProcessLocation(point, node.Entry.LaneInRoadnet);
		
		if(searchResult.NeedSearchOtherTree(dist))
		{
			if(first) 
			{
				if(node.Side2 != null)
				{
					Search(depth+1, point, node.Side2, searchResult);
				}
			}
			else 
			{
				if(node.Side1 != null)
				{
					Search(depth+1, point, node.Side1, searchResult);
				}
			}
		}
	}
	
	/// <summary>
	/// Same walk as the overload above, with VehicleType handed to every ProcessLocation call; the
	/// two must be changed together.
	/// </summary>
	private void Search(int depth, Vector3 point, RoadKDTreeNode node, KDSearchResult searchResult, VehicleTypes VehicleType)
	{
		// An empty tree has no root, and so nothing to offer.
		if(node == null)
		{
			return;
		}
		
		bool first;
		float val = 0;
		float dist = Single.MaxValue;
		
		switch(node.Type)
		{
		case RoadKDTreeNodeType.X:
			val = point.x;
			dist = point.x-node.Entry.Point.x;
			break;
		case RoadKDTreeNodeType.Y:
			val = point.y;
			dist = point.y-node.Entry.Point.y;
			break;
		case RoadKDTreeNodeType.Z:
			val = point.z;
			dist = point.z-node.Entry.Point.z;
			break;
		case RoadKDTreeNodeType.Leaf:
			searchResult.ProcessLocation(point, node.Entry.LaneInRoadnet, VehicleType);
			return;
		}
		
		if(val < node.Median)
		{
			first = true;
			if(node.Side1 != null)
			{
				Search(depth+1, point, node.Side1, searchResult, VehicleType);
			}
		}
		else
		{
			first = false;
			if(node.Side2 != null)
			{
				Search(depth+1, point, node.Side2, searchResult, VehicleType);
			}
		}
		
		searchResult.ProcessLocation(point, node.Entry.LaneInRoadnet, VehicleType);
		
		if(searchResult.NeedSearchOtherTree(dist))
		{
			if(first) 
			{
				if(node.Side2 != null)
				{
					Search(depth+1, point, node.Side2, searchResult, VehicleType);
				}
			}
			else 
			{
				if(node.Side1 != null)
				{
					Search(depth+1, point, node.Side1, searchResult, VehicleType);
				}
			}
		}
	}
	
	
	/// <summary>
	/// depth % 3 picks the axis, and the SplitBy call sorts pointset in place on it. The median
	/// entry becomes this node, and the entries before and after it become Side1 and Side2. One
	/// entry gives a Leaf with median 0. Example: 5 entries give median index 2 with two entries
	/// per side; 2 entries give index 1, one entry in Side1 and a null Side2.
	/// </summary>
	private RoadKDTreeNode BuildTree(int depth, List<RoadKDTreeEntry> pointset)
	{
		if(pointset.Count == 0)
			return null;
		else if(pointset.Count == 1)
			return new RoadKDTreeNode(pointset[0], 0, null, null, RoadKDTreeNodeType.Leaf);
		
		switch(depth % 3)
		{
			case 0:
				var resultList1 = SplitByX(pointset);
				
				RoadKDTreeNode node1side1 = BuildTree(depth+1, resultList1.Side1List);
				RoadKDTreeNode node1side2 = BuildTree(depth+1, resultList1.Side2List);
				
				// pointset[medianIndex] is the median entry only because SplitByX has just sorted
				// this same list in place.
				return new RoadKDTreeNode(pointset[resultList1.medianIndex], resultList1.median, node1side1, node1side2, RoadKDTreeNodeType.X);
			case 1:
				var resultList2 = SplitByY(pointset);
				
				RoadKDTreeNode node2side1 = BuildTree(depth+1, resultList2.Side1List);
				RoadKDTreeNode node2side2 = BuildTree(depth+1, resultList2.Side2List);
				
				return new RoadKDTreeNode(pointset[resultList2.medianIndex], resultList2.median, node2side1, node2side2, RoadKDTreeNodeType.Y);
			case 2:
				var resultList3 = SplitByZ(pointset);
				
				RoadKDTreeNode node3side1 = BuildTree(depth+1, resultList3.Side1List);
				RoadKDTreeNode node3side2 = BuildTree(depth+1, resultList3.Side2List);
				
				return new RoadKDTreeNode(pointset[resultList3.medianIndex], resultList3.median, node3side1, node3side2, RoadKDTreeNodeType.Z);
		}
		return null;
	}
	
	/// <summary>
	/// Copies the entries strictly before and after index floor(count/2) into new lists, leaving
	/// the median entry in neither. Example: x values 1, 3, 5, 7 give index 2, median 5, Side1 {1,
	/// 3} and Side2 {7}.
	/// </summary>
	private RoadKDTreeSplitList SplitByX(List<RoadKDTreeEntry> pointset)
	{
		pointset.Sort(xComparer);
		float median;
		int medianIndex = Mathf.FloorToInt(pointset.Count/2f);
		median = pointset[medianIndex].Point.x;
		
		var side1List = new List<RoadKDTreeEntry>(Mathf.CeilToInt(pointset.Count/2f));
		var side2List = new List<RoadKDTreeEntry>(Mathf.CeilToInt(pointset.Count/2f));
		
		for(int i = 0; i < medianIndex; i++)
		{
			side1List.Add(pointset[i]);
		}
		
		for(int i = medianIndex+1; i < pointset.Count; i++)
		{
			side2List.Add(pointset[i]);
		}
		
		return new RoadKDTreeSplitList(side1List, side2List, median, medianIndex);
	}
	
	private RoadKDTreeSplitList SplitByY(List<RoadKDTreeEntry> pointset)
	{
		pointset.Sort(yComparer);
		float median;
		int medianIndex = Mathf.FloorToInt(pointset.Count/2f);
		median = pointset[medianIndex].Point.y;
		
		var side1List = new List<RoadKDTreeEntry>(Mathf.CeilToInt(pointset.Count/2f));
		var side2List = new List<RoadKDTreeEntry>(Mathf.CeilToInt(pointset.Count/2f));
		
		for(int i = 0; i < medianIndex; i++)
		{
			side1List.Add(pointset[i]);
		}
		
		for(int i = medianIndex+1; i < pointset.Count; i++)
		{
			side2List.Add(pointset[i]);
		}
		
		return new RoadKDTreeSplitList(side1List, side2List, median, medianIndex);
	}
	
	private RoadKDTreeSplitList SplitByZ(List<RoadKDTreeEntry> pointset)
	{
		pointset.Sort(zComparer);
		float median;
		int medianIndex = Mathf.FloorToInt(pointset.Count/2f);
		median = pointset[medianIndex].Point.z;
		
		var side1List = new List<RoadKDTreeEntry>(Mathf.CeilToInt(pointset.Count/2f));
		var side2List = new List<RoadKDTreeEntry>(Mathf.CeilToInt(pointset.Count/2f));
		
		for(int i = 0; i < medianIndex; i++)
		{
			side1List.Add(pointset[i]);
		}
		
		for(int i = medianIndex+1; i < pointset.Count; i++)
		{
			side2List.Add(pointset[i]);
		}
		
		return new RoadKDTreeSplitList(side1List, side2List, median, medianIndex);
	}
}

/// <summary>
/// One sample point tied to the lane it came from; a lane usually has several.
/// </summary>
public class RoadKDTreeEntry
{
	public Vector3 Point;
	public Lane LaneInRoadnet;
	public RoadKDTreeEntry(Vector3 point, Lane lane)
	{
		Point = point;
		LaneInRoadnet = lane;
	}
}

/// <summary>
/// Median always equals Entry's coordinate on the node's axis, because both come from the same
/// sorted element.
/// </summary>
public class RoadKDTreeNode
{
	public RoadKDTreeEntry Entry;
	public float Median;
	public RoadKDTreeNode Side1;
	public RoadKDTreeNode Side2;
	public RoadKDTreeNode Parent;
	public RoadKDTreeNodeType Type;
	
	public RoadKDTreeNode(RoadKDTreeEntry entry, float median, RoadKDTreeNode side1, RoadKDTreeNode side2, RoadKDTreeNodeType type)
	{
		Entry = entry;
		Median = median;
		Side1 = side1;
		if (side1 != null)
		{
			side1.Parent = this;		
		}
		Side2 = side2;
		if (side2 != null)
		{
			side2.Parent = this;		
		}
		Type = type;
	}
}

public class RoadKDTreeSplitList
{
	public List<RoadKDTreeEntry> Side1List;
	public List<RoadKDTreeEntry> Side2List;
	public float median;
	public int medianIndex;
	public RoadKDTreeSplitList(List<RoadKDTreeEntry> LeftList, List<RoadKDTreeEntry> RightList, float median, int medianIndex)
	{
		this.Side1List = LeftList;
		this.Side2List = RightList;
		this.median = median;
		this.medianIndex = medianIndex;
	}
}
