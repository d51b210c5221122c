/*
 * PathRN is an ordered list of path nodes with a cursor. The Go methods move the cursor and set it
 * to -1 when nothing matches, and GetNode returns null for any index outside the list, so the
 * current and next node read as null after a failed move or past the end. CalculateDirectionPopups
 * runs over the whole list and copies each connector's turn direction back onto the lane nodes
 * just before it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathRN {
    List<PathNode> nodes;
    int currentIndex;

    public PathRN() {
        nodes = new List<PathNode>();
        currentIndex = 0;
    }

    public int GetCurrentIndex() {
        return currentIndex;
    }

    public PathNode GetCurrentNode() {
        return GetNode(currentIndex);
    }

    public PathNode GetNextNode() {
        return GetNode(currentIndex + 1);
    }

    public PathNode GetNode(int index) {
        if (index >= nodes.Count || index < 0) {
            return null;
        }
        return nodes[index];
    }

    /// <summary>
    /// Scans forward from the cursor and returns the first connector node's index. Offsets 0
    /// through maxSteps are checked: with the cursor at 3 and maxSteps 2, nodes 3, 4 and 5 are
    /// checked.
    /// </summary>
    public int GetNextConnectorIndex(int maxSteps = int.MaxValue) {
        // With the cursor at -1 (after a failed Go call) there is no node to start from.
        if (currentIndex < 0) {
            return -1;
        }
        for (int i = 0; i < nodes.Count - currentIndex; i++) {
            if (i > maxSteps) {
                return -1;
            }
            if (nodes[currentIndex + i].Location.IsConnector) {
                return currentIndex + i;
            }
        }
        return -1;
    }

    public void DebugDrawPath(Color color, float height, float time = 0) {
        for (int i = 0; i < nodes.Count; i++) {
            nodes[i].Location.LineSegment.DebugDrawLine(color, height, time);
        }
    }

    public void AddNode(PathNode node) {
        nodes.Add(node);
    }

    /// <summary>
    /// Takes the first match from the start of the list, not the one nearest the cursor.
    /// </summary>
    public bool GoToLocation(LocationInRoadnet location) {
        for (int i = 0; i < nodes.Count; i++) {
            if (nodes[i].Location == location) {
                currentIndex = i;
                return true;
            }
        }
        currentIndex = -1;
        return false;
    }

    public bool GoToIndex(int index) {
        if (index >= 0 && index < nodes.Count) {
            currentIndex = index;
            return true;
        }
        else {
            currentIndex = -1;
            return false;
        }
    }

    /// <summary>
    /// Picks the matching node nearest the cursor, and the earliest one on a tie. With the cursor
    /// at 5 and matches at 2 and 7, the distances are 3 and 2, so it picks 7.
    /// </summary>
    public bool GoToLocations(List<LocationInRoadnet> locations) {
        int bestIndex = -1;
        int bestDistance = int.MaxValue;
        for (int i = 0; i < nodes.Count; i++) {
            int index = locations.IndexOf(nodes[i].Location);
            if (index >= 0) {
                int distance = Mathf.Abs(i - currentIndex);
                if (distance < bestDistance) {
                    bestIndex = i;
                    bestDistance = distance;
                }
            }
        }
        if (bestIndex != -1) {
            currentIndex = bestIndex;
            return true;
        }
        else {
            currentIndex = -1;
            return false;
        }
    }

    /// <summary>
    /// Sets all (junction) nodes up to some amount of nodes before a connector a popup direction
    /// if the next connector has a direction.
    /// </summary>
    /// <param name="segmentsBeforePopup">The nodes should always end before another intersection.</param>
    public void CalculateDirectionPopups(int segmentsBeforePopup) {
        if (nodes.Count == 0) {
            return;
        }
        bool previousNodeWasConnector = nodes[0].Location.IsConnector;
        for (int i = 1; i < nodes.Count; i++) {
            // Acts only on a step from a lane node into a connector node, so a connector's later
            // nodes are not treated again.
            if (!previousNodeWasConnector && nodes[i].Location.IsConnector) {
                nodes[i].PopupDirection = TSLaneConnector.DirectionToPopupDirection(nodes[i].Location.Connector.direction);
                // The loop below stops above end, so segmentsBeforePopup-1 nodes are marked. With
                // i=10 and segmentsBeforePopup 3, end is 7, so nodes 9 and 8 are marked. Node 0 is
                // never marked.
                int end = Mathf.Max(0, i - segmentsBeforePopup);
                for (int j = i - 1; j > end; j--) {
                    if (nodes[j].Location.IsConnector) {
                        break; //Shouldn't be able to happen, but to be safe...
                    }
                    // Copies the connector node's PopupConnector, which its constructor set to
                    // that node's own connector.
                    nodes[j].SetPopup(nodes[i].PopupDirection, nodes[i].PopupConnector);
                }
            }
            previousNodeWasConnector = nodes[i].Location.IsConnector;
        }
    }

    /// <summary>
    /// The cursor is left as it was, so after the call it points at a different node.
    /// </summary>
    public void ReverseDirection() {
        nodes.Reverse();
    }
}

public class PathNode {

    public LocationInRoadnet Location;
    public PopupDirection PopupDirection; //The direction a right/left/straight arrow should popup
    public TSLaneConnector PopupConnector; //The connector associated with the popup message

    /// <summary>
    /// PopupConnector starts as the location's own connector, which is null for a lane location
    /// built without one.
    /// </summary>
    public PathNode(LocationInRoadnet location) {
        Location = location;
        PopupDirection = PopupDirection.None;
        PopupConnector = Location.Connector;
    }

    public void SetPopup(PopupDirection direction, TSLaneConnector connector) {
        PopupDirection = direction;
        PopupConnector = connector;
    }
}
