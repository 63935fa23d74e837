/*
 * Runs an A* search over the neighbour links of ProceduralCell objects and builds a list of Nodes
 * from start to target. SetCellGrid must be called before any search, because each search first
 * walks CellGrid to detach the previous search's nodes from their cells. A Node attaches itself to
 * its cell through cell.node, so a cell reached again during the same search reuses its node along
 * with its gCost and parent. The cost of stepping into a cell adds up hex distance, the cell's
 * movement cost, a turn penalty, an edge penalty and the adjacency costs of that cell's own
 * neighbours. Neighbours are randomly reordered before they are scored, so paths of equal cost can
 * differ between runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Retro.Collections;

namespace ProceduralLevelBuilder
{
    [System.Serializable]
    public class ProceduralLevelPathing
    {
        public const string NODE = "New Node";
        public const string CLOSEDSET = "Adding to closed set";

        List<ProceduralCell> _cells;
        public List<ProceduralCell> CellGrid { get { return _cells; } protected set { _cells = value; } }
        /// <summary>
        /// One heap is shared by every search on this instance and is cleared at the start of each
        /// search.
        /// </summary>
        private Heap<Node> openSet = new Heap<Node>(40000);


        public void SetCellGrid(List<ProceduralCell> cellGrid)
        {
            CellGrid = cellGrid;
        }

        /// <summary>
        /// Returns a list of nodes which represent the path with minimum cost from start to target
        /// </summary>
        /// <param name="start"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool GetPath(ProceduralCell start, ProceduralCell target, ProceduralCosts costs, List<Node> path)
        {
            // Clears the output first; AppendPath on its own adds to whatever the list already
            // holds.
            path.Clear();
            return AppendPath(start, target, costs, path);
        }

        private void ClearNodes()
        {
            foreach (var cell in CellGrid)
            {
                cell.node = null;
            }
        }

        /// <summary>
        /// Returns true only when the target is taken from the open set. When it returns false,
        /// because the open set ran out or the iteration cap was hit, it still appends a partial
        /// path to the output list.
        /// </summary>
        public bool AppendPath(ProceduralCell start, ProceduralCell target, ProceduralCosts costs, List<Node> path)
        {
            // Clears stale nodes first, so gCost and parent values left by an earlier search
            // cannot leak into this one.
            ClearNodes();
            HashSet<ProceduralCell> closedSet = new HashSet<ProceduralCell>();
            Node startNode = new Node(start);
            // The Node constructor sets target.node, so when the target is reached as a neighbour
            // this same targetNode gets its parent. That parent link is what lets RetracePath walk
            // back from it.
            Node targetNode = new Node(target);
            openSet.Clear();
            openSet.Add(startNode);

            startNode.gCost = 0f;
            Node node = null;

            ReadOnlyCollection<ProceduralCell> neighbours;
            ReadOnlyCollection<ProceduralCell> neighbourNeighbours;
            // The pooled list is returned to the pool on each of the three exits below.
            List<Node> sortedNeighbours = ListPool<Node>.Get();
            Node neighbourNode = null;
            float newCost;
            int c = 0;
            // A check of c++ > max stops the search when the 1002nd pop is about to happen, so at
            // most 1001 nodes are expanded.
            int max = 1000;
            int maxIterations = CellGrid.Count;

            while (openSet.Count > 0)
            {
                if (c++ > max) {
                    // When the cap is hit, the path is retraced from the last expanded node rather
                    // than from the target.
                    this.RetracePath(path, startNode, node);
                    ListPool<Node>.Release(sortedNeighbours);
                    return false;
                }
                node = openSet.RemoveFirst();
                closedSet.Add(node.cell);

                // The target counts as reached when it is popped, not when it is first found as a
                // neighbour.
                if (node.cell == target)
                {
                    this.RetracePath(path, startNode, targetNode);
                    ListPool<Node>.Release(sortedNeighbours);
                    return true;
                }
                neighbours = node.cell.Neighbours;
                sortedNeighbours.Clear();
                for (int i = 0; i < neighbours.Count; i++)
                {
                    var currNeighbour = neighbours[i];
                    neighbourNode = null;
                    // A cell with no node yet gets a new one; otherwise the node from earlier in
                    // this search is reused, keeping its cost and parent.
                    if (currNeighbour.node == null)
                    {
                        neighbourNode = new Node(currNeighbour);
                    }
                    else
                    {
                        neighbourNode = currNeighbour.node;
                    }
                    if (neighbourNode == null)
                    {
                        neighbourNode = new Node(currNeighbour);
                    }
                    sortedNeighbours.Add(neighbourNode);
                }
                // RandomSort ignores its arguments, so this mixes the neighbour order and changes
                // which of several equal-cost neighbours enters the heap first.
                sortedNeighbours.Sort(RandomSort); //mix them up so we don't get reliable levels without challenge
                for (int i = 0; i < sortedNeighbours.Count; i++)
                {
                    // Skips cells that are already closed and cells whose movement cost is
                    // infinite, which treats the latter as impassable.
                    if (closedSet.Contains(sortedNeighbours[i].cell) || float.IsInfinity(sortedNeighbours[i].cell.GetMovementCost(costs))) continue;
                    // Base step cost is the parent's gCost, plus the hex distance, plus the cost
                    // of entering the neighbour.
                    newCost = node.gCost + this.GetDistance(node, sortedNeighbours[i]) + sortedNeighbours[i].cell.GetMovementCost(costs);
                    // The turn penalty needs a grandparent, so the first step out of the start has
                    // none. The term is 1 - (dot * 0.5 + 0.5) on directions flattened to the
                    // horizontal plane, quantized and then scaled by turnCost. Going straight
                    // gives a dot of 1 and a term of 0; a full reversal gives a dot of -1 and a
                    // term of 1; a 60 degree turn gives a dot of 0.5 and a term of 0.25 before
                    // quantizing.
                    if (node.parent != null)
                    {
                        // 0 if continuing straight, 1 if turning back, 0.33 bucket size
                        newCost += (1f - (Vector3.Dot((node.parent.cell.position - node.cell.position).WithY(0).normalized, (node.cell.position - sortedNeighbours[i].cell.position).WithY(0).normalized) * .5f + .5f)).QuantizeRound(.3333f) * costs.turnCost;
                        
                    }
                    // Only a positive edgeCost adds a penalty, scaled by outOfBoundsCost.
                    if (sortedNeighbours[i].cell.edgeCost > 0)
                    {
                        newCost += sortedNeighbours[i].cell.edgeCost * costs.outOfBoundsCost;
                    }
                    // cost for adjacent cells
                    neighbourNeighbours = sortedNeighbours[i].cell.Neighbours;
                    // Adds the adjacency cost of each neighbour of the candidate cell, and that
                    // includes the cell being expanded.
                    for (int j = 0; j < neighbourNeighbours.Count; j++)
                    {
                        newCost += neighbourNeighbours[j].GetAdjacencyCost(costs);
                    }

                    // The node is written when the new cost beats its current one, or when it is
                    // not yet in the open set. A new node's gCost starts as infinity, so any real
                    // cost wins.
                    if (newCost < sortedNeighbours[i].gCost || !openSet.Contains(sortedNeighbours[i]))
                    {
                        sortedNeighbours[i].gCost = newCost;
                        // The heuristic is the hex distance from the expanding node to the target.
                        sortedNeighbours[i].hCost = this.GetDistance(node, targetNode);
                        sortedNeighbours[i].parent = node;
                        if (!openSet.Contains(sortedNeighbours[i]))
                        {
                            openSet.Add(sortedNeighbours[i]);
                            openSet.UpdateItem(sortedNeighbours[i]);
                        }
                    }
                }
            }
            // The open set ran out without reaching the target. targetNode then has no parent, so
            // the appended path is just the start node followed by the target node.
            this.RetracePath(path, startNode, targetNode);
            ListPool<Node>.Release(sortedNeighbours);
            return false;
        }

        /// <summary>
        /// Returns -1, 0 or 1 at random, because the integer upper bound of Random.Range is
        /// exclusive.
        /// </summary>
        private int RandomSort<T>(T a, T b)
        {
            return UnityEngine.Random.Range(-1, 2);
        }

        /// <summary>
        /// Follows parent links back from target until it reaches start or a null link, then adds
        /// start, reverses the list and appends it to resultPath.
        /// </summary>
        private List<Node> RetracePath(List<Node> resultPath, Node start, Node target)
        {
            List<Node> path = new List<Node>();
            Node currentNode = target;
            while (currentNode != start && currentNode != null)
            {
                path.Add(currentNode);
                currentNode = currentNode.parent;
            }
            path.Add(start);
            path.Reverse();
            resultPath.AddRange(path);
            return path;
        }

        /// <summary>
        /// Hex-coordinate distance is used both as the step length and as the heuristic.
        /// </summary>
        private float GetDistance(Node node1, Node node2)
        {
            // Could use euclid distance here. Yes i said it.
            return node1.cell.coordinate.DistanceTo(node2.cell.coordinate);
        }

        /// <summary>
        /// Search state for one cell during a single search. Creating a Node overwrites cell.node
        /// with the new instance.
        /// </summary>
        public class Node : IHeapItem<Node>
        {
            public ProceduralCell cell;
            public float hCost;
            public float gCost;
            public Node parent;

            int _heapIndex;

            public Node(ProceduralCell cell)
            {
                this.cell = cell;
                
                // Costs start at infinity, so any real cost compares lower in the relaxation test.
                hCost = Mathf.Infinity;
                gCost = Mathf.Infinity;
                parent = null;
                cell.node = this;
            }

            /// <summary>
            /// The sum of the the current cost of the start node (gCost), and the estimated cost to the end node (hCost)
            /// </summary>
            public float FCost
            {
                get
                {
                    return gCost + hCost;
                }
            }

            /// <summary>
            /// reset the h and g costs as well as the parent node
            /// </summary>
            /// <param name="cell"></param>
            public void Set(ProceduralCell cell)
            {
                this.cell = cell;
                hCost = Mathf.Infinity;
                gCost = Mathf.Infinity;
                parent = null;
            }


            /// <summary>
            /// The result is negated, so a lower FCost compares as greater, and equal FCosts fall
            /// back to the lower hCost. For example, FCosts of 5 and 7 give 5.CompareTo(7) = -1,
            /// which is returned as 1.
            /// </summary>
            public int CompareTo(Node other)
            {
                int compare = FCost.CompareTo(other.FCost);
                if (compare == 0)
                {
                    compare = hCost.CompareTo(other.hCost);
                }

                return -compare;
            }

            /// <summary>
            /// The node's slot in Heap&lt;Node&gt;, kept on the node for the heap's use.
            /// </summary>
            public int HeapIndex { get { return _heapIndex; } set { _heapIndex = value; } }
        }
    }
}
