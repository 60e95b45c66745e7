using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 地图
/// The walkable graph of the current scene: GameScene.buildMap adds the road and stair lines, then a
/// node at each door edge. Nodes sit at line ends, joins and crossings; each link is a straight segment.
/// </summary>
public class Map
{
    /// <summary>
    /// 路径节点
    /// </summary>
    public class Node
    {
        public Vector2 position;
        /// <summary>
        /// A closed node is never passed by getShortestPathPoints (a closed door's edge blocks the way).
        /// </summary>
        public bool isClosed;
        public List<Node> links = new List<Node>();

        public Node(Vector2 pos, bool closed)
        {
            position = pos;
            isClosed = closed;
        }
    }

    private static Map m_instance;

    /// <summary>
    /// Points closer than this are one point, and a line end this close to another line touches it.
    /// It is 0.01, the same lift Character.moveTo gives its origin.
    /// </summary>
    private const float m_tolerance = 0.01f;

    private List<Node> m_nodes = new List<Node>();

    private Map()
    {
    }
    /// <summary>
    /// 获取实例
    /// </summary>
    public static Map instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new Map();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Every segment of the map as {from, to}, each once; PathsViewer shows these.
    /// </summary>
    public List<Vector2[]> segments
    {
        get
        {
            List<Vector2[]> list = new List<Vector2[]>();
            foreach (Node[] e in _edges())
            {
                list.Add(new Vector2[] { e[0].position, e[1].position });
            }
            return list;
        }
    }

    /// <summary>
    /// 添加主路径
    /// Adds the line p0-p1. Where it crosses a segment already in the map, or one of the two touches
    /// the other with an end, both are cut at that point and share a node there.
    /// </summary>
    public void addMainPathByLine(Vector2 p0, Vector2 p1)
    {
        List<Vector2> cuts = new List<Vector2>();
        cuts.Add(p0);
        cuts.Add(p1);

        foreach (Node[] e in _edges())
        {
            Vector2 a = e[0].position;
            Vector2 b = e[1].position;
            List<Vector2> pts = new List<Vector2>();
            // Ends that touch; for lines lying on each other this gives the ends of the overlap.
            if (_distToSegment(p0, a, b) <= m_tolerance) pts.Add(p0);
            if (_distToSegment(p1, a, b) <= m_tolerance) pts.Add(p1);
            if (_distToSegment(a, p0, p1) <= m_tolerance) pts.Add(a);
            if (_distToSegment(b, p0, p1) <= m_tolerance) pts.Add(b);
            Vector2 x;
            // A touching end is kept exact rather than the crossing worked out next to it.
            if (pts.Count == 0 && _cross(p0, p1, a, b, out x))
            {
                pts.Add(x);
            }
            if (pts.Count == 0)
            {
                continue;
            }
            cuts.AddRange(pts);
            _splitEdge(e[0], e[1], pts);
        }

        _sortAlong(cuts, p0, p1);
        Node prev = null;
        foreach (Vector2 c in cuts)
        {
            Node n = _getNode(c);
            if (prev != null && prev != n)
            {
                _link(prev, n);
            }
            prev = n;
        }
    }

    /// <summary>
    /// 垂直交点
    /// Looks straight down from pt for the first segment at or below it; outPt is the point hit.
    /// False when no segment lies under pt. A point exactly on a line may miss it by float error,
    /// which is why Character.moveTo lifts its origin by 0.01 first.
    /// </summary>
    public bool getVerticalLineIntersection(Vector2 pt, ref Vector2 outPt)
    {
        return _verticalHit(pt, true, ref outPt);
    }

    /// <summary>
    /// The door variant: unlike getVerticalLineIntersection it takes the nearest segment straight
    /// above or below pt, since a door edge (door position lowered by posOffset.y, not lifted) may
    /// sit a hair under the floor it stands on.
    /// </summary>
    public bool getVerticalLineIntersectionEx(Vector2 pt, ref Vector2 outPt)
    {
        return _verticalHit(pt, false, ref outPt);
    }

    /// <summary>
    /// 添加单独节点
    /// Adds a node at pt, cutting the segment under it in two. At an existing node the new node hangs
    /// off it instead, so removing it never takes a node of the map away. Null when pt is on no path.
    /// </summary>
    public Node addSingleNode(Vector2 pt, bool isClosed = false)
    {
        Node near = _findNode(pt);
        if (near != null)
        {
            Node n = new Node(pt, isClosed);
            m_nodes.Add(n);
            _link(n, near);
            return n;
        }

        Node[] best = null;
        float bestDist = m_tolerance;
        foreach (Node[] e in _edges())
        {
            float d = _distToSegment(pt, e[0].position, e[1].position);
            if (d <= bestDist)
            {
                bestDist = d;
                best = e;
            }
        }
        if (best == null)
        {
            return null;
        }
        Node node = new Node(pt, isClosed);
        m_nodes.Add(node);
        _unlink(best[0], best[1]);
        _link(best[0], node);
        _link(node, best[1]);
        return node;
    }

    /// <summary>
    /// 移除单独节点
    /// Removes a node made by addSingleNode and joins the two ends it cut apart. Null does nothing.
    /// </summary>
    public void removeSingleNode(Node node)
    {
        if (node == null || !m_nodes.Remove(node))
        {
            return;
        }
        List<Node> ends = new List<Node>(node.links);
        foreach (Node n in ends)
        {
            _unlink(node, n);
        }
        if (ends.Count == 2)
        {
            _link(ends[0], ends[1]);
        }
    }

    /// <summary>
    /// 最短路径
    /// Dijkstra from head to tail over the links, never passing a closed node. points runs from head to
    /// tail, each node's position plus offset (z 0). False and null points when no route exists.
    /// </summary>
    public bool getShortestPathPoints(Node head, Node tail, out Vector3[] points, Vector2 offset)
    {
        points = null;
        Dictionary<Node, float> dist = new Dictionary<Node, float>();
        Dictionary<Node, Node> prev = new Dictionary<Node, Node>();
        List<Node> open = new List<Node>();
        dist[head] = 0;
        open.Add(head);

        while (open.Count > 0)
        {
            Node cur = open[0];
            foreach (Node n in open)
            {
                if (dist[n] < dist[cur])
                {
                    cur = n;
                }
            }
            open.Remove(cur);
            if (cur == tail)
            {
                break;
            }
            foreach (Node n in cur.links)
            {
                if (n.isClosed)
                {
                    continue;
                }
                float d = dist[cur] + (n.position - cur.position).magnitude;
                float old;
                if (!dist.TryGetValue(n, out old))
                {
                    open.Add(n);
                }
                else if (d >= old)
                {
                    continue;
                }
                dist[n] = d;
                prev[n] = cur;
            }
        }

        if (!dist.ContainsKey(tail))
        {
            return false;
        }
        List<Vector3> list = new List<Vector3>();
        for (Node n = tail; n != head; n = prev[n])
        {
            list.Add(n.position + offset);
        }
        list.Add(head.position + offset);
        list.Reverse();
        points = list.ToArray();
        return true;
    }

    /// <summary>
    /// 清除
    /// </summary>
    public void clear()
    {
        m_nodes.Clear();
    }


    //----------- inner -----------
    private bool _verticalHit(Vector2 pt, bool belowOnly, ref Vector2 outPt)
    {
        bool found = false;
        Vector2 best = new Vector2();
        foreach (Node[] e in _edges())
        {
            Vector2 a = e[0].position;
            Vector2 b = e[1].position;
            Vector2 hit;
            if (Mathf.Abs(b.x - a.x) <= m_tolerance)
            {
                // A vertical segment under pt: the point of it nearest pt.
                if (Mathf.Abs(pt.x - a.x) > m_tolerance)
                {
                    continue;
                }
                hit = new Vector2(pt.x, Mathf.Clamp(pt.y, Mathf.Min(a.y, b.y), Mathf.Max(a.y, b.y)));
            }
            else
            {
                if (pt.x < Mathf.Min(a.x, b.x) || pt.x > Mathf.Max(a.x, b.x))
                {
                    continue;
                }
                hit = new Vector2(pt.x, a.y + (b.y - a.y) * (pt.x - a.x) / (b.x - a.x));
            }
            if (belowOnly && hit.y > pt.y)
            {
                continue;
            }
            if (!found || Mathf.Abs(pt.y - hit.y) < Mathf.Abs(pt.y - best.y))
            {
                best = hit;
                found = true;
            }
        }
        if (found)
        {
            outPt = best;
        }
        return found;
    }

    /// <summary>
    /// Each linked pair once, as {a, b}.
    /// </summary>
    private List<Node[]> _edges()
    {
        List<Node[]> list = new List<Node[]>();
        HashSet<Node> done = new HashSet<Node>();
        foreach (Node a in m_nodes)
        {
            done.Add(a);
            foreach (Node b in a.links)
            {
                if (!done.Contains(b))
                {
                    list.Add(new Node[] { a, b });
                }
            }
        }
        return list;
    }

    private void _splitEdge(Node a, Node b, List<Vector2> pts)
    {
        _unlink(a, b);
        _sortAlong(pts, a.position, b.position);
        Node prev = a;
        foreach (Vector2 p in pts)
        {
            Node n = _getNode(p);
            if (n != prev)
            {
                _link(prev, n);
                prev = n;
            }
        }
        if (prev != b)
        {
            _link(prev, b);
        }
    }

    private Node _findNode(Vector2 pt)
    {
        Node best = null;
        float bestDist = m_tolerance;
        foreach (Node n in m_nodes)
        {
            float d = (n.position - pt).magnitude;
            if (d <= bestDist)
            {
                bestDist = d;
                best = n;
            }
        }
        return best;
    }

    private Node _getNode(Vector2 pt)
    {
        Node n = _findNode(pt);
        if (n == null)
        {
            n = new Node(pt, false);
            m_nodes.Add(n);
        }
        return n;
    }

    private static void _link(Node a, Node b)
    {
        if (!a.links.Contains(b))
        {
            a.links.Add(b);
            b.links.Add(a);
        }
    }

    private static void _unlink(Node a, Node b)
    {
        a.links.Remove(b);
        b.links.Remove(a);
    }

    private static void _sortAlong(List<Vector2> pts, Vector2 from, Vector2 to)
    {
        Vector2 dir = to - from;
        pts.Sort((p, q) => Vector2.Dot(p - from, dir).CompareTo(Vector2.Dot(q - from, dir)));
    }

    /// <summary>
    /// Where segments p0-p1 and q0-q1 cross; parallel ones never cross (their touching ends are
    /// found by the distance checks).
    /// </summary>
    private static bool _cross(Vector2 p0, Vector2 p1, Vector2 q0, Vector2 q1, out Vector2 pt)
    {
        pt = new Vector2();
        Vector2 r = p1 - p0;
        Vector2 s = q1 - q0;
        float d = r.x * s.y - r.y * s.x;
        if (Mathf.Abs(d) <= 1e-6f * r.magnitude * s.magnitude)
        {
            return false;
        }
        Vector2 qp = q0 - p0;
        float t = (qp.x * s.y - qp.y * s.x) / d;
        float u = (qp.x * r.y - qp.y * r.x) / d;
        if (t < 0 || t > 1 || u < 0 || u > 1)
        {
            return false;
        }
        pt = p0 + r * t;
        return true;
    }

    private static float _distToSegment(Vector2 p, Vector2 a, Vector2 b)
    {
        Vector2 ab = b - a;
        float len2 = Vector2.Dot(ab, ab);
        float t = len2 > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2) : 0;
        return (p - (a + ab * t)).magnitude;
    }
}
