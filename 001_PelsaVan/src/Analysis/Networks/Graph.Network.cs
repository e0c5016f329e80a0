/*
 * Models a directed graph whose named nodes and links carry caller-chosen data, and computes
 * all-pairs cheapest routes over it. A Network owns two name-keyed dictionaries; each Node or Link
 * registers itself in them from the shared ItemCore constructor, and each Node keeps lists of the
 * links leaving and entering it. Data objects that implement IGraphNodeData or IGraphLinkData are
 * told when they are attached and asked before they are replaced or removed, so they can veto
 * either change. Setting IsReadOnly freezes a network for good. Scheme values export a network as
 * plain names and data and rebuild one from them, renaming clashes on the way in. ShortestPathSet
 * runs one Dijkstra search per node and answers cost, first-link, last-link and route queries from
 * the tables it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Text;

namespace PelsaVan.Analysis.Networks
{
    /// <summary>
    /// Concrete graph types supply the node and link data types and may override the two factories
    /// below to give new items default data.
    /// </summary>
    public abstract class Graph<TNodeData, TLinkData> : StaticInstance<Graph<TNodeData, TLinkData>>
    {
        protected Graph() { }

        /// <summary>
        /// Called by Network.MakeNodeData only when no NewNodeMaking handler is attached; the base
        /// version returns default(TNodeData).
        /// </summary>
        protected virtual TNodeData DefaultNodeData(string name) { return default(TNodeData); }
        protected virtual TLinkData DefaultLinkData(string name) { return default(TLinkData); }

        /// <summary>
        /// Holds precomputed cheapest routes between every ordered pair of nodes that are
        /// connected. The tables are filled once in the constructor and are not updated if the
        /// network changes later.
        /// </summary>
        public class ShortestPathSet
        {
            /// <summary>
            /// The cost selector maps each link's data to the cost of crossing that link. The
            /// search never revisits a settled node, so it depends on these costs not being
            /// negative.
            /// </summary>
            public ShortestPathSet(Network network, Func<TLinkData, double> costSelector)
            {
                network.ArgumentNotNull();
                costSelector.ArgumentNotNull();

                _network = network;
                _cost = costSelector;

                // One full search per origin, so the work grows with the node count times the cost
                // of a single search.
                foreach (var origin in network.Nodes) { Search(origin); }
            }

            /// <summary>
            /// Dijkstra search from one origin along the links from start to goal. Every node
            /// reached gets its total cost, the first link of its path and the last one.
            /// </summary>
            void Search(Node origin)
            {
                // costs holds the best cost found so far for every reached node. settled holds
                // nodes whose cost is final.
                var settled = new HashSet<Node>();
                var costs = new Dictionary<Node, double> { { origin, 0 } };
                // Every origin reaches itself at cost 0. This entry lets GetPath return an empty
                // route when origin and destination are the same node. No first or last link is
                // stored for this pair.
                _total_cost[new OriginAndDestination(origin, origin)] = 0;

                while (true)
                {
                    // Picks the next node with a linear scan over the reached but unsettled nodes.
                    // When none are left, every node reachable from the origin has been settled.
                    var open = costs.Where(pair => !settled.Contains(pair.Key)).ToArray();
                    if (open.Length == 0) { break; }
                    // Takes the cheapest open node. On a tie, the one found earlier in the scan
                    // wins.
                    var current = open.Aggregate((a, b) => b.Value < a.Value ? b : a);
                    settled.Add(current.Key);

                    foreach (var link in current.Key.StartLinks)
                    {
                        var goal = link.GoalNode;
                        var cost = current.Value + _cost(link.Value);
                        double known;
                        // A goal is skipped if it is already final or already has an equal or
                        // cheaper cost. Example: with links A→B cost 4, A→C cost 1 and C→B cost 2,
                        // B is first recorded at 4 and is then lowered to 3 when C is settled.
                        if (settled.Contains(goal) || (costs.TryGetValue(goal, out known) && known <= cost)) { continue; }

                        costs[goal] = cost;
                        var od = new OriginAndDestination(origin, goal);
                        _total_cost[od] = cost;
                        // The first link of a route is inherited from the route to the current
                        // node. In the example above, the route A→B at cost 3 keeps A→C as its
                        // first link, and C→B becomes its last link.
                        _first[od] = current.Key.Equals(origin) ? link : _first[new OriginAndDestination(origin, current.Key)];
                        _last[od] = link;
                    }
                }
            }

            readonly Network _network;
            public Network Network { get { return _network; } }

            readonly Func<TLinkData, double> _cost;

            readonly Dictionary<OriginAndDestination, double> _total_cost
                = new Dictionary<OriginAndDestination, double>();

            readonly Dictionary<OriginAndDestination, Link> _first
                = new Dictionary<OriginAndDestination, Link>();

            readonly Dictionary<OriginAndDestination, Link> _last
                = new Dictionary<OriginAndDestination, Link>();

            readonly Dictionary<Node, SortedDictionary<double, Node>> _cost_cash
                = new Dictionary<Node, SortedDictionary<double, Node>>();

            /// <summary>
            /// Returns NaN for pairs the search never reached, so callers can tell an unreachable
            /// pair from a cost of 0.
            /// </summary>
            public double GetMinimumCost(OriginAndDestination od)
            {
                var result = _total_cost.ElementAtOrDefault(od, double.NaN);
                return result;
            }

            public Link GetFirstLink(OriginAndDestination od)
            {
                var result = _first.ElementAtOrDefault(od);
                return result;
            }

            public Link GetLastLink(OriginAndDestination od)
            {
                var result = _last.ElementAtOrDefault(od);
                return result;
            }

            /// <summary>
            /// Returns null when the destination is unreachable, and an empty sequence when origin
            /// and destination are the same node. The checks are kept outside the iterator so that
            /// they run at call time, not at first enumeration.
            /// </summary>
            public IEnumerable<Link> GetPath(OriginAndDestination od)
            {
                od.ArgumentNotNull();
                if (!_total_cost.ContainsKey(od)) { return null; }

                return GetPathCore(od);
            }

            /// <summary>
            /// Walks the route hop by hop. After each link it restarts from that link's goal, using
            /// the first link stored for the search from that node toward the same destination.
            /// </summary>
            IEnumerable<Link> GetPathCore(OriginAndDestination od)
            {
                while (!od.Origin.Equals(od.Destination))
                {
                    var link = _first[od];
                    yield return link;

                    od = new OriginAndDestination(link.GoalNode, od.Destination);
                }
            }
        }

        /// <summary>
        /// Key for the route tables. Two keys are equal when both their origin nodes and their
        /// destination nodes are equal.
        /// </summary>
        public class OriginAndDestination : PelsaVanCore.ElementValue<OriginAndDestination>
        {
            public OriginAndDestination(Node o, Node d)
            {
                o.ArgumentNotNull();
                d.ArgumentNotNull();

                _o = o;
                _d = d;
            }

            readonly Node _o;
            public Node Origin { get { return _o; } }
            readonly Node _d;
            public Node Destination { get { return _d; } }

            public sealed override Boolean Equals(OriginAndDestination other)
            {
                if (other == null) { return false; }
                var result = Object.Equals(_o, other.Origin) && Object.Equals(_d, other.Destination);
                return result;
            }

            public sealed override int GetHashCode()
            {
                // Combines the two node hashes with a bitwise OR, so (A, B) and (B, A) get the
                // same hash code while still comparing unequal.
                var result = _o.GetHashCode() | _d.GetHashCode();
                return result;
            }

            public sealed override String ToString()
            {
                var result = _o.Name + " to " + _d.Name;
                return result;
            }
        }

        /// <summary>
        /// Nodes and links are stored by name, so names are unique within a network. A link and a
        /// node may share a name because they live in separate dictionaries.
        /// </summary>
        public sealed class Network : PelsaVanCore.NonElement
        {
            IDictionary<String, Node> _nodes = new Dictionary<String, Node>();
            IDictionary<String, Link> _links = new Dictionary<String, Link>();

            /// <summary>
            /// Stay null until the network is frozen. After that they hold fixed snapshots that
            /// Nodes and Links return.
            /// </summary>
            ReadOnlyCollection<Node> _nodes_list;
            ReadOnlyCollection<Link> _links_list;

            public event Action<Node> NewNodeMade;
            /// <summary>
            /// When a handler is attached, its result becomes the data of each node created without
            /// explicit data. This takes priority over DefaultNodeData.
            /// </summary>
            public event Func<String, TNodeData> NewNodeMaking;
            public event Action<Link> NewLinkMade;
            public event Func<String, TLinkData> NewLinkMaking;

            /// <summary>
            /// Resolves data in this order: the NewNodeMaking handler, then DefaultNodeData on the
            /// graph instance exposed as ItemCore, then default(TNodeData).
            /// </summary>
            public TNodeData MakeNodeData(String name)
            {
                if (NewNodeMaking != null)
                {
                    var data = NewNodeMaking(name);
                    return data;
                }

                if (ItemCore != null)
                {
                    var data = ItemCore.DefaultNodeData(name);
                    return data;
                }

                return default(TNodeData);
            }

            public TLinkData MakeLinkData(String name)
            {
                if (NewLinkMaking != null)
                {
                    var data = NewLinkMaking(name);
                    return data;
                }
                if (ItemCore != null)
                {
                    var data = ItemCore.DefaultLinkData(name);
                    return data;
                }
                return default(TLinkData);
            }

            /// <summary>
            /// The setter can only switch the network to read-only; assigning false does nothing.
            /// The flag itself is read from whether _nodes is still a plain Dictionary.
            /// </summary>
            public Boolean IsReadOnly
            {
                get { return !(_nodes is Dictionary<String, Node>); }
                set
                {
                    if (value && !IsReadOnly)
                    {
                        // Nodes are frozen first, so their link lists stop accepting changes
                        // before the dictionaries are replaced.
                        foreach (var node in Nodes) { node.ToReadOnly(); }

                        _nodes = _nodes.ToReadOnly();
                        _links = _links.ToReadOnly();

                        _nodes_list = _nodes.SelectValue().ToArray().ToReadOnlyCollection();
                        _links_list = _links.SelectValue().ToArray().ToReadOnlyCollection();
                    }
                }
            }

            /// <summary>
            /// While the network is writable, this enumerates the live dictionary, so adding or
            /// removing items during enumeration affects it.
            /// </summary>
            public IEnumerable<Node> Nodes { get { return _nodes_list ?? _nodes.Values.ToEnumerable(); } }
            public Int32 CountNode { get { return _nodes.Count; } }
            public Boolean ContainsNode(String name) { return _nodes.ContainsKey(name); }

            /// <summary>
            /// Rejects null or blank names, and returns null when no node has that name.
            /// </summary>
            public Node GetNode(String name)
            {
                name.ArgumentNotNull();
                Checker.ArgumentTrue(!String.IsNullOrWhiteSpace(name));

                var node = _nodes.ElementAtOrDefault(name);
                return node;
            }

            /// <summary>
            /// MakeNodeData runs, and so raises NewNodeMaking, even when a node with this name
            /// already exists and the data it produces is thrown away.
            /// </summary>
            public Node GetOrMakeNode(String name)
            {
                var node = GetOrMakeNode(name, MakeNodeData(name));
                return node;
            }

            public Node GetOrMakeNode(String name, TNodeData data)
            {
                Checker.StateTrue(!IsReadOnly);

                // An existing node is returned unchanged and the given data is ignored. A new node
                // adds itself to _nodes inside its constructor.
                var node = GetNode(name) ?? new Node(name, data, this);
                return node;
            }

            public void RemoveNode(String name)
            {
                Checker.StateTrue(!IsReadOnly);

                var node = GetNode(name);
                if (node != null) { node.Remove(); }
            }

            public IEnumerable<Link> Links { get { return _links_list ?? _links.Values.ToEnumerable(); } }
            public Int32 CountLink { get { return _links.Count; } }
            public Boolean ContainsLink(String name) { return _links.ContainsKey(name); }

            public Link GetLink(String name)
            {
                name.ArgumentNotNull();
                Checker.ArgumentTrue(!String.IsNullOrWhiteSpace(name));

                var link = _links.ElementAtOrDefault(name);
                return link;
            }

            /// <summary>
            /// As with nodes, NewLinkMaking fires even when the link already exists.
            /// </summary>
            public Link GetOrMakeLink(String name, String start, String goal)
            {
                var link = GetOrMakeLink(name, start, goal, MakeLinkData(name));
                return link;
            }

            public Link GetOrMakeLink(String name, String start, String goal, TLinkData data)
            {
                Checker.StateTrue(!IsReadOnly);

                // An existing link is returned as it is, even if its endpoints differ from start
                // and goal. A new link creates any missing endpoint nodes with their default data.
                var link = GetLink(name) ?? new Link(name, data, this, start, goal);
                return link;
            }

            public void RemoveLink(String name)
            {
                Checker.StateTrue(!IsReadOnly);

                var link = GetLink(name);
                if (link != null) { link.Remove(); }
            }

            /// <summary>
            /// Serializable snapshot of a network: node schemes and link schemes that refer to
            /// nodes by name.
            /// </summary>
            [Serializable]
            public struct Scheme
            {
                readonly IEnumerable<Node.Scheme> _Node;
                public IEnumerable<Node.Scheme> Node { get { return _Node; } }
                readonly IEnumerable<Link.Scheme> _Link;
                public IEnumerable<Link.Scheme> Link { get { return _Link; } }

                [EditorBrowsable(EditorBrowsableState.Never)]
                new public static Boolean Equals(Object objA, Object objB) { return Object.Equals(objA, objB); }
                [EditorBrowsable(EditorBrowsableState.Never)]
                public static new Boolean ReferenceEquals(Object objA, Object objB) { return Object.ReferenceEquals(objA, objB); }

                public Scheme(IEnumerable<Node.Scheme> nodes, IEnumerable<Link.Scheme> links)
                {
                    nodes.ArgumentNotNull();
                    links.ArgumentNotNull();

                    _Node = nodes;
                    _Link = links;
                }

                /// <summary>
                /// Always builds a fresh, writable network from the scheme's contents.
                /// </summary>
                public Network ToGraph()
                {
                    var nw = new Network();
                    nw.ImportScheme(this);
                    return nw;
                }
            }

            /// <summary>
            /// Materializes both sequences into arrays, so the scheme does not follow later changes
            /// to this network.
            /// </summary>
            public Scheme ExportScheme()
            {
                var scheme = new Scheme
                (
                    this.Nodes.Select(node => new Node.Scheme(node.Name, node.Value)).ToArray(),
                    this.Links.Select(link => new Link.Scheme(link.Name, link.Value, link.StartNode.Name, link.GoalNode.Name)).ToArray()
                );

                return scheme;
            }

            /// <summary>
            /// With add false, the existing dictionaries are cleared before the import. With add
            /// true, imported items are merged in, and names that clash are renamed.
            /// </summary>
            public void ImportScheme(Scheme scheme, Boolean add = false)
            {
                Checker.StateTrue(!IsReadOnly);

                // Only the dictionaries are emptied here. The Remove hooks and the data hooks are
                // not run for the old items.
                if (!add) { _nodes.Clear(); _links.Clear(); }

                // Maps each scheme node name to the name it finally received, so that links attach
                // to the renamed nodes. If a scheme repeats a node name, the later entry wins the
                // mapping.
                var renamed = new Dictionary<String, String>();
                foreach (var node in scheme.Node.Where(ns => !String.IsNullOrWhiteSpace(ns.ToString())))
                {
                    var name = node.ToString();

                    var new_name = name;
                    // Tries the plain name first, then appends ToExcelColumnLabel of 0, 1, 2 and
                    // so on until a name is free.
                    for (int i = -1; ContainsNode(new_name); new_name = name + (++i).ToExcelColumnLabel()) { }

                    GetOrMakeNode(new_name, node.Data);
                    renamed[name] = new_name;
                }
                foreach (var link in scheme.Link.Where(ls => !String.IsNullOrWhiteSpace(ls.ToString())))
                {
                    var name = link.ToString();

                    var new_name = name;
                    for (int i = -1; ContainsLink(new_name); new_name = name + (++i).ToExcelColumnLabel()) { }

                    // Endpoints that are not among the imported nodes keep their names.
                    // GetOrMakeLink then finds an existing node by that name or creates one with
                    // default data.
                    var start = link.Start != null && renamed.ContainsKey(link.Start) ? renamed[link.Start] : link.Start;
                    var goal = link.Goal != null && renamed.ContainsKey(link.Goal) ? renamed[link.Goal] : link.Goal;
                    GetOrMakeLink(new_name, start, goal, link.Data);
                }
            }

            /// <summary>
            /// For example, a network with 3 nodes and 2 links prints as "3x2Graph".
            /// </summary>
            public sealed override String ToString()
            {
                return CountNode + "x" + CountLink + "Graph";
            }

            /// <summary>
            /// Shared base of Node and Link. The constructor wires each item into its network, and
            /// Remove and Value call the data hooks.
            /// </summary>
            public abstract class ItemCore<TData> : DataHeadCore, IDataValue<TData>
            {
                /// <summary>
                /// Runs once for each closed type and rejects any TData that is neither of the
                /// graph's two data types.
                /// </summary>
                static ItemCore()
                {
                    Checker.ArgumentTrue
                    (
                        typeof(TData) == typeof(TNodeData)
                        ||
                        typeof(TData) == typeof(TLinkData)
                    );
                }

                readonly String _name = "";
                Network _network;
                TData _data;

                internal ItemCore(String name, TData data, Network network, String start, String goal)
                {
                    name.ArgumentNotNull();
                    Checker.ArgumentTrue(!String.IsNullOrWhiteSpace(name));
                    _name = name;
                    _data = data;
                    _network = network;

                    // Links resolve or create their endpoints before they register themselves.
                    // This is why a node is always present under a link's start and goal names.
                    if (this is Link)
                    {
                        var link = this as Link;

                        var source = _network.GetOrMakeNode(start);
                        var target = _network.GetOrMakeNode(goal);

                        // Adds the link to the start node's StartLinks and to the goal node's
                        // GoalLinks. The shortest-path search follows StartLinks.
                        source.AddLinkToNode(link, true);
                        target.AddLinkToNode(link, false);

                        _network._links[_name] = link;

                        if (_network.NewLinkMade != null) { _network.NewLinkMade(link); }

                        if (link.Value is IGraphLinkData)
                        {
                            var data_link = link.Value as IGraphLinkData;
                            data_link.SetLinkData(link);
                        }
                    }
                    else
                    {
                        var node = this as Node;
                        // A node registers itself here, which is how GetOrMakeNode finds it
                        // afterwards.
                        _network._nodes[_name] = node;

                        if (_network.NewNodeMade != null) { _network.NewNodeMade(node); }

                        if (node.Value is IGraphNodeData)
                        {
                            var data_node = node.Value as IGraphNodeData;
                            data_node.SetNodeData(node);
                        }
                    }
                }

                protected abstract void RemoveLinkFromNode(Link link, Boolean fromStart);
                protected abstract void AddLinkToNode(Link link, Boolean fromStart);

                public Network Graph { get { return _network; } }

                public sealed override String Name { get { return _name; } }
                public sealed override Type ValueType { get { return typeof(TData); } }

                /// <summary>
                /// Assignments are ignored when the item has been removed or the network is
                /// read-only. They are also ignored when the old data's remove hook or the new
                /// data's set hook returns false.
                /// </summary>
                public TData Value
                {
                    get { return _data; }
                    set
                    {
                        if (_network != null && !_network.IsReadOnly && RemoveData() && SetData(value))
                        {
                            _data = value;
                        }
                    }
                }

                /// <summary>
                /// Nothing happens if the data's remove hook returns false. Otherwise the item
                /// leaves its network, and afterwards IsRemoved reports true.
                /// </summary>
                public void Remove()
                {
                    Checker.StateTrue(!_network.IsReadOnly);

                    if (_network != null && RemoveData())
                    {
                        if (this is Link)
                        {
                            var link = this as Link;
                            // The link is detached from both endpoint nodes while StartNode and
                            // GoalNode are still set. The last call then clears those two
                            // references on the link itself.
                            _network._links.Remove(Name);

                            link.StartNode.RemoveLinkFromNode(link, true);
                            link.GoalNode.RemoveLinkFromNode(link, false);
                            link.RemoveLinkFromNode(link, false);
                        }
                        else
                        {
                            var node = this as Node;
                            // The link lists are copied because each removal changes them. A
                            // self-loop appears in both lists, but on the second pass RemoveLink
                            // finds no link by that name and does nothing.
                            foreach (var link in node.StartLinks.ToArray().ConcatItem(node.GoalLinks.ToArray()))
                            {
                                _network.RemoveLink(link.Name);
                            }
                            _network._nodes.Remove(Name);
                        }

                        // Marks the item as removed.
                        _network = null;
                    }
                }

                public Boolean IsRemoved { get { return _network == null; } }
                public Boolean IsNode { get { return GetType() != typeof(Link); } }

                /// <summary>
                /// Lets new data that implements the matching interface attach to this item and
                /// veto the change by returning false. Any other data is accepted.
                /// </summary>
                Boolean SetData(TData data)
                {
                    if (this is Link)
                    {
                        var link = this as Link;
                        if (data is IGraphLinkData) { var data_link = data as IGraphLinkData; return data_link.SetLinkData(link); }
                    }
                    else
                    {
                        var node = this as Node;
                        if (data is IGraphNodeData) { var data_node = data as IGraphNodeData; return data_node.SetNodeData(node); }
                    }

                    return true;
                }

                /// <summary>
                /// Asks the current data whether it may be detached. Data without the hook
                /// interface always allows it.
                /// </summary>
                Boolean RemoveData()
                {
                    if (IsNode)
                    {
                        if (Value is IGraphNodeData) { var data_node = Value as IGraphNodeData; return data_node.RemoveNodeData(); }
                    }
                    else
                    {
                        if (Value is IGraphLinkData) { var data_link = Value as IGraphLinkData; return data_link.RemoveLinkData(); }
                    }

                    return true;
                }

                /// <summary>
                /// Reports the data's own headers when the data is an IDataHead, and the base
                /// headers otherwise.
                /// </summary>
                public sealed override IEnumerable<KeyValuePair<String, String>> GetOtherHeaders()
                {
                    if (_data is IDataHead) { var head = _data as IDataHead; return head.GetOtherHeaders(); }
                    return base.GetOtherHeaders();
                }

                /// <summary>
                /// Items are compared by identity, while their hash code comes from the name. Equal
                /// items therefore always have equal hashes.
                /// </summary>
                public sealed override Boolean Equals(IDataHead obj) { return ReferenceEquals(obj, this); }

                public sealed override int GetHashCode() { return _name.GetHashCode(); }

                public sealed override String ToString() { return _name; }
            }
        }

        public sealed class Link : Network.ItemCore<TLinkData>
        {
            internal Link(String name, TLinkData data, Network network, String start, String goal)
                :
                base(name, data, network, start, goal)
            {
                // The base constructor has already created or found both nodes by these names, so
                // these calls look them up.
                _start = network.GetOrMakeNode(start);
                _goal = network.GetOrMakeNode(goal);
            }

            Node _start;
            public Node StartNode { get { return _start; } }

            Node _goal;
            public Node GoalNode { get { return _goal; } }

            /// <summary>
            /// The arguments are ignored: the call simply clears both endpoint references, which
            /// Remove does as its final step for a link.
            /// </summary>
            protected sealed override void RemoveLinkFromNode(Link link, Boolean startLink)
            {
                _start = null;
                _goal = null;
            }

            /// <summary>
            /// Links keep no link lists of their own, so nothing is needed here.
            /// </summary>
            protected sealed override void AddLinkToNode(Link link, Boolean startLink) { }

            [Serializable]
            public struct Scheme
            {
                readonly String _Name;
                readonly TLinkData _Data;
                readonly String _Start;
                readonly String _Goal;

                [EditorBrowsable(EditorBrowsableState.Never)]
                new public static Boolean Equals(Object objA, Object objB) { return Object.Equals(objA, objB); }
                [EditorBrowsable(EditorBrowsableState.Never)]
                public static new Boolean ReferenceEquals(Object objA, Object objB) { return Object.ReferenceEquals(objA, objB); }

                public Scheme(String name, TLinkData data, String start, String goal)
                {
                    _Name = name;
                    _Data = data;
                    _Start = start;
                    _Goal = goal;
                }

                public TLinkData Data { get { return _Data; } }
                public String Start { get { return _Start; } }
                public String Goal { get { return _Goal; } }

                public override string ToString() { return _Name; }
            }
        }

        /// <summary>
        /// Vertex whose StartLinks are the links that leave it and whose GoalLinks are the links
        /// that enter it.
        /// </summary>
        public sealed class Node : Network.ItemCore<TNodeData>
        {
            internal Node(String name, TNodeData data, Network network)
                :
                base(name, data, network, null, null)
            {
                // The public collections are read-only views, and changes are made through the
                // _core lists.
                _start_core = new List<Link>();
                _goal_core = new List<Link>();
                _start = _start_core.ToReadOnlyCollection();
                _goal = _goal_core.ToReadOnlyCollection();
            }

            IList<Link> _start_core;
            IList<Link> _goal_core;
            readonly ReadOnlyCollection<Link> _start;
            readonly ReadOnlyCollection<Link> _goal;

            public ReadOnlyCollection<Link> StartLinks { get { return _start; } }
            public ReadOnlyCollection<Link> GoalLinks { get { return _goal; } }

            /// <summary>
            /// Points the writable handles at the read-only collections, whose IList Add and Remove
            /// throw NotSupportedException. Any later change to this node's links therefore fails.
            /// </summary>
            internal void ToReadOnly()
            {
                _start_core = _start;
                _goal_core = _goal;
            }

            protected sealed override void RemoveLinkFromNode(Link link, Boolean fromStart)
            {
                if (fromStart) { _start_core.Remove(link); }
                else { _goal_core.Remove(link); }
            }

            protected sealed override void AddLinkToNode(Link link, Boolean fromStart)
            {
                if (fromStart) { _start_core.Add(link); }
                else { _goal_core.Add(link); }
            }

            [Serializable]
            public struct Scheme
            {
                readonly String _Name;
                readonly TNodeData _Data;

                [EditorBrowsable(EditorBrowsableState.Never)]
                new public static Boolean Equals(Object objA, Object objB) { return Object.Equals(objA, objB); }
                [EditorBrowsable(EditorBrowsableState.Never)]
                public static new Boolean ReferenceEquals(Object objA, Object objB) { return Object.ReferenceEquals(objA, objB); }

                public Scheme(String name, TNodeData data)
                {
                    _Name = name;
                    _Data = data;
                }

                public TNodeData Data { get { return _Data; } }

                public override string ToString() { return _Name; }
            }
        }

        /// <summary>
        /// Implemented by link data that needs to know its link. Either method can return false to
        /// veto attaching or detaching.
        /// </summary>
        protected interface IGraphLinkData
        {
            Boolean SetLinkData(Link link);
            Boolean RemoveLinkData();
        }

        /// <summary>
        /// Node counterpart of IGraphLinkData, called with the node that owns the data.
        /// </summary>
        protected interface IGraphNodeData
        {
            Boolean SetNodeData(Node node);
            Boolean RemoveNodeData();
        }
    }
}
