using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using PelsaVan.Drawing;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis.Networks
{
    public static partial class Graph
    {
        #region Make method overloads

        #region By 3 type

        /// <summary>
        /// Create graph by Nodes and Links yourself.
        /// If not distinct by name, that makes error.
        /// </summary>
        /// <typeparam name="T">
        /// The type of node datum and link datum.
        /// Use when node datum and link datum is same type.
        /// </typeparam>
        /// <param name="records">
        /// The data used to Node and Link
        /// </param>
        /// <param name="isNode">
        /// Select the method. Whether it is a node or a link.
        /// If true, it is a node, and will be creatable.
        /// </param>
        /// <param name="nodeNameSelector">
        /// The naming method for Node.
        /// This name is used to identify Node itself,
        /// therefore need a distinct method.
        /// </param>
        /// <param name="startNodeNameSelector">
        /// This name is used to identify start Node of Link.
        /// </param>
        /// <param name="goalNodeNameSelector">
        /// This name is used to identify goal Node of Link.
        /// If null is specify it, the current
        /// nodeNameSelector will be used.
        /// </param>
        /// <param name="linkNameSelector">
        /// Optional. The naming method for Link.<br />
        /// This name is used to identify Link itself.
        /// <br />
        /// If null is specified, the name is automatically
        /// determined by the startNodeNameSelector and
        /// goalNodeNameSelector.
        /// </param>
        /// <returns></returns>
        public static Graph<T, T>.Network.Scheme Make<T>(
            IEnumerable<T> records, Func<T, bool> isNode,
            Func<T, string> nodeNameSelector,
            Func<T, string> startNodeNameSelector,
            Func<T, string> goalNodeNameSelector = null,
            Func<T, string> linkNameSelector = null)
        {
            // Without a goal selector, the goal of a link is named by the node naming method. The
            // link record then points at itself as goal, which suits records that carry their own
            // node name.
            goalNodeNameSelector = goalNodeNameSelector ?? nodeNameSelector;

            // The records are used directly as node data and link data. The generic overload then
            // gets identity data selectors of the same type T.
            return Make(
                records, isNode, nodeNameSelector,
                startNodeNameSelector, goalNodeNameSelector,
                TypeInference.ReturnAs, TypeInference.ReturnAs,
                linkNameSelector);
        }

        /// <summary>
        /// Create graph by Nodes and Links yourself.
        /// If not distinct by name, that makes error.
        /// </summary>
        /// <typeparam name="TNodeData">
        /// The type of node data.
        /// Use when differ types about node datum and link datum
        /// </typeparam>
        /// <typeparam name="TLinkData">
        /// The type of link data.
        /// Use when differ types about node datum and link datum
        /// </typeparam>
        /// <param name="nodeRecords">
        /// The data used to Node
        /// </param>
        /// <param name="linkRecords">
        /// The data used to Link
        /// </param>
        /// <param name="nodeNameSelector">
        /// The naming method for Node.
        /// This name is used to identify Node itself,
        /// therefore need a distinct method.
        /// </param>
        /// <param name="startNodeNameSelector">
        /// This name is used to identify start Node of Link.
        /// </param>
        /// <param name="goalNodeNameSelector">
        /// This name is used to identify goal Node of Link.
        /// </param>
        /// <param name="linkNameSelector">
        /// Optional. The naming method for Link.<br />
        /// This name is used to identify Link itself.//<br />
        /// If null is specified, the name is automatically
        /// determined by the startNodeNameSelector and
        /// goalNodeNameSelector.
        /// </param>
        /// <returns></returns>
        public static Graph<TNodeData, TLinkData>.Network.Scheme Make<TNodeData, TLinkData>(
            IEnumerable<TNodeData> nodeRecords,
            IEnumerable<TLinkData> linkRecords,
            Func<TNodeData, string> nodeNameSelector,
            Func<TLinkData, string> startNodeNameSelector,
            Func<TLinkData, string> goalNodeNameSelector,
            Func<TLinkData, string> linkNameSelector = null)
        {
            // Records become their own data through identity selectors, so TNodeData and TLinkData
            // are both the record types.
            return Make(
                nodeRecords, linkRecords,
                nodeNameSelector, startNodeNameSelector, goalNodeNameSelector,
                TypeInference.ReturnAs, TypeInference.ReturnAs,
                linkNameSelector);
        }

        #endregion

        #region By 2 type

        /// <summary>
        /// Create graph by Nodes and Links yourself.
        /// If not distinct by name, that makes error.
        /// </summary>
        /// <typeparam name="T">
        /// The type of node datum and link datum.
        /// Use when node datum and link datum is same type.
        /// </typeparam>
        /// <typeparam name="TNodeData">
        /// The generated type of node data.
        /// </typeparam>
        /// <typeparam name="TLinkData">
        /// The generated type of link data.
        /// </typeparam>
        /// <param name="records">
        /// The data used to Node and Link
        /// </param>
        /// <param name="isNode">
        /// Select the method. Whether it is a node or a link.
        /// If true, it is a node, and will be Creatable.
        /// </param>
        /// <param name="nodeNameSelector">
        /// The naming method for Node.
        /// This name is used to identify Node itself,
        /// therefore need a distinct method.
        /// </param>
        /// <param name="startNodeNameSelector">
        /// This name is used to identify start Node of Link.
        /// </param>
        /// <param name="goalNodeNameSelector">
        /// This name is used to identify goal Node of Link.
        /// </param>
        /// <param name="nodeDataSelector">
        /// This will be node data genarater.
        /// </param>
        /// <param name="linkDataSelector">
        /// This will be link data genarater.
        /// </param>
        /// <param name="linkNameSelector">
        /// Optional. The naming method for Link.<br />
        /// This name is used to identify Link itself.//<br />
        /// If null is specified, the name is automatically
        /// determined by the startNodeNameSelector and
        /// goalNodeNameSelector.
        /// </param>
        /// <returns></returns>
        public static Graph<TNodeData, TLinkData>.Network.Scheme Make<T, TNodeData, TLinkData>(
            IEnumerable<T> records, Func<T, bool> isNode,
            Func<T, string> nodeNameSelector,
            Func<T, string> startNodeNameSelector,
            Func<T, string> goalNodeNameSelector,
            Func<T, TNodeData> nodeDataSelector,
            Func<T, TLinkData> linkDataSelector,
            Func<T, string> linkNameSelector = null)
        {
            // Only records and isNode are checked here. The name and data selectors are checked by
            // the overload that is called next.
            Checker.ArgumentNotNull(records, 1);
            Checker.ArgumentNotNull(isNode, 1);

            // Both queries read the same source and call isNode once per record for each query.
            // The source is enumerated twice, and isNode must give the same answer each time, or a
            // record could become both a node and a link, or neither.
            var nodeRecords = records.Where(isNode);
            var linkRecords = records.Where(record => !isNode(record));

            return Make
                (nodeRecords, linkRecords,
                nodeNameSelector, startNodeNameSelector, goalNodeNameSelector,
                nodeDataSelector, linkDataSelector,
                linkNameSelector);
        }

        /// <summary>
        /// Create graph by Nodes and Links yourself.
        /// If not distinct by name, that makes error.
        /// </summary>
        /// <typeparam name="TNodeRecords">
        /// The type of node record. Contain it generated TNodeData instance.
        /// </typeparam>
        /// <typeparam name="TLinkRecords">
        /// The type of link record. Contain it generated TLinkData instance.
        /// </typeparam>
        /// <typeparam name="TNodeData">
        /// The generated type of node data.
        /// </typeparam>
        /// <typeparam name="TLinkData">
        /// The generated type of link data.
        /// </typeparam>
        /// <param name="nodeRecords">
        /// The data used to Node
        /// </param>
        /// <param name="linkRecords">
        /// The data used to Link
        /// </param>
        /// <param name="nodeNameSelector">
        /// The naming method for Node.
        /// This name is used to identify Node itself,
        /// therefore need a distinct method.
        /// </param>
        /// <param name="startNodeNameSelector">
        /// This name is used to identify start Node of Link.
        /// </param>
        /// <param name="goalNodeNameSelector">
        /// This name is used to identify goal Node of Link.
        /// </param>
        /// <param name="nodeDataSelector">
        /// This will be node data genarater.
        /// </param>
        /// <param name="linkDataSelector">
        /// This will be link data genarater.
        /// </param>
        /// <param name="linkNameSelector">
        /// Optional. The naming method for Link.<br />
        /// This name is used to identify Link itself.//<br />
        /// If null is specified, the name is automatically
        /// determined by the startNodeNameSelector and
        /// goalNodeNameSelector.
        /// </param>
        /// <returns></returns>
        public static Graph<TNodeData, TLinkData>.Network.Scheme Make<TNodeRecords, TLinkRecords, TNodeData, TLinkData>(
            IEnumerable<TNodeRecords> nodeRecords,
            IEnumerable<TLinkRecords> linkRecords,
            Func<TNodeRecords, string> nodeNameSelector,
            Func<TLinkRecords, string> startNodeNameSelector,
            Func<TLinkRecords, string> goalNodeNameSelector,
            Func<TNodeRecords, TNodeData> nodeDataSelector,
            Func<TLinkRecords, TLinkData> linkDataSelector,
            Func<TLinkRecords, string> linkNameSelector = null)
        {
            // All required selectors are checked before any query is built. This means a null
            // selector fails at the call, not later during enumeration. Only linkNameSelector may
            // be null.
            Checker.ArgumentNotNull(nodeRecords, 1);
            Checker.ArgumentNotNull(nodeNameSelector, 1);
            Checker.ArgumentNotNull(nodeDataSelector, 1);

            Checker.ArgumentNotNull(linkRecords, 1);
            Checker.ArgumentNotNull(linkDataSelector, 1);

            Checker.ArgumentNotNull(startNodeNameSelector, 1);
            Checker.ArgumentNotNull(goalNodeNameSelector, 1);

            // When no link name selector is given, each link is named "start-goal" from its two
            // end node names. For example, start "A" and goal "B" give "A-B". Two links between
            // the same pair in the same direction then share a name, so callers with parallel
            // links must pass their own selector.
            linkNameSelector =
                linkNameSelector ??
                (record => startNodeNameSelector(record) + "-" + goalNodeNameSelector(record));

            // Nodes and links are deferred LINQ queries. The selectors run only when the
            // Network.Scheme constructor enumerates them, so exceptions thrown by the selectors
            // surface there, not here.
            var nodes = nodeRecords.Select(
                record => new Graph<TNodeData, TLinkData>.Node.Scheme(
                    nodeNameSelector(record), nodeDataSelector(record)));

            var links = linkRecords.Select(
                record => new Graph<TNodeData, TLinkData>.Link.Scheme(
                    linkNameSelector(record), linkDataSelector(record),
                    startNodeNameSelector(record), goalNodeNameSelector(record)));

            return new Graph<TNodeData, TLinkData>.Network.Scheme(nodes, links);
        }

        #endregion

        #endregion
    }

    public static partial class Graph
    {
        /// <summary>
        /// Draws each link as a line from its start node to its goal node, then each node as a
        /// circle with its name, at the given points.
        /// </summary>
        static MetaImageBuilder DrawGraphCore<TNodeData, TLinkData>(
            IDictionary<Graph<TNodeData, TLinkData>.Node, PointF> nodePoints,
            IList<Graph<TNodeData, TLinkData>.Link> links)
        {
            const float radius = 4;
            var builder = new MetaImageBuilder();
            var g = builder.Graphics;
            if (g == null) { return builder; }

            foreach (var link in links)
            {
                var start = nodePoints[link.StartNode];
                var goal = nodePoints[link.GoalNode];
                g.DrawLine(start.X, start.Y, goal.X, goal.Y, 1f, Color.Black, LineCap.ArrowAnchor);
            }
            foreach (var pair in nodePoints)
            {
                g.FillEllipse(Brushes.White, pair.Value.X - radius, pair.Value.Y - radius, 2 * radius, 2 * radius);
                g.DrawEllipse(Pens.Black, pair.Value.X - radius, pair.Value.Y - radius, 2 * radius, 2 * radius);
                g.DrawString(pair.Key.Name, pair.Value.X + radius, pair.Value.Y + radius);
            }
            return builder;
        }

        /// <summary>
        /// Draws a chosen subset of nodes at the points the selector gives, together with the links
        /// that join them. Both arguments must be non-null.
        /// </summary>
        public static MetaImageBuilder DrawGraph<TNodeData, TLinkData>(
            this IEnumerable<Graph<TNodeData, TLinkData>.Node> nodes,
            Func<Graph<TNodeData, TLinkData>.Node, PointF> nodePointSelector)
        {
            Checker.ArgumentNotNull(nodes, 1);
            Checker.ArgumentNotNull(nodePointSelector, 1);

            // Each node is paired with its point in a dictionary keyed by node. A node that
            // appears twice in the input makes building the dictionary fail.
            var node_points = nodes.ZipValue(nodePointSelector).ToDictionary();

            // Links are collected from both ends of every node, so a link between two listed nodes
            // is found twice. Distinct removes that repeat. A link is kept only when both its
            // start and goal nodes are in the input set, so links leading outside the set are not
            // drawn.
            var links =
                node_points.Keys
                    .SelectMany(node => node.StartLinks.Concat(node.GoalLinks))
                    .Distinct()
                    .Where(link =>
                        node_points.ContainsKey(link.StartNode) &&
                        node_points.ContainsKey(link.GoalNode))
                    .ToArrayCast<Graph<TNodeData, TLinkData>.Link>();

            return DrawGraphCore<TNodeData, TLinkData>(node_points, links);
        }

        /// <summary>
        /// Draws starting from links, with a length for each link. Each item is one step of a
        /// layout in which every link's drawn length approaches its given length, and calling it
        /// draws that step. The nodes start spread on a circle; the steps end when no node moves
        /// more than 0.01, or after 1000 steps.
        /// </summary>
        public static IEnumerable<Func<MetaImageBuilder>> DrawGraph<TNodeData, TLinkData>(
            this IEnumerable<Graph<TNodeData, TLinkData>.Link> links,
            Func<Graph<TNodeData, TLinkData>.Link, float> linkLengthSelector)
        {
            Checker.ArgumentNotNull(links, 1);
            Checker.ArgumentNotNull(linkLengthSelector, 1);

            return DrawGraphSteps(links.ToArray(), linkLengthSelector);
        }

        static IEnumerable<Func<MetaImageBuilder>> DrawGraphSteps<TNodeData, TLinkData>(
            Graph<TNodeData, TLinkData>.Link[] links,
            Func<Graph<TNodeData, TLinkData>.Link, float> linkLengthSelector)
        {
            var nodes = links.SelectMany(link => new[] { link.StartNode, link.GoalNode }).Distinct().ToArray();
            // The circle's radius is the longest link's length, and its centre lies that far from
            // both axes.
            var radius = links.Select(linkLengthSelector).DefaultIfEmpty().Max();
            var points = nodes.ZipValue((node, i) => new PointF(
                radius * (1 + (float)Math.Cos(2 * Math.PI * i / nodes.Length)),
                radius * (1 + (float)Math.Sin(2 * Math.PI * i / nodes.Length)))).ToDictionary();
            for (int step = 0; step < 1000; step++)
            {
                var next = new Dictionary<Graph<TNodeData, TLinkData>.Node, PointF>(points);
                foreach (var link in links)
                {
                    var start = next[link.StartNode];
                    var goal = next[link.GoalNode];
                    var dx = goal.X - start.X;
                    var dy = goal.Y - start.Y;
                    var length = (float)Math.Sqrt(dx * dx + dy * dy);
                    if (length == 0) { continue; }
                    // Each end moves along the link by a quarter of the difference from the wanted length.
                    var share = 0.25f * (length - linkLengthSelector(link)) / length;
                    next[link.StartNode] = new PointF(start.X + share * dx, start.Y + share * dy);
                    next[link.GoalNode] = new PointF(goal.X - share * dx, goal.Y - share * dy);
                }
                var moved = nodes.Select(node => Math.Sqrt(Math.Pow(next[node].X - points[node].X, 2) + Math.Pow(next[node].Y - points[node].Y, 2))).DefaultIfEmpty().Max();
                points = next;
                yield return () => DrawGraphCore<TNodeData, TLinkData>(next, links);
                if (moved <= 0.01) { yield break; }
            }
        }
    }
}
