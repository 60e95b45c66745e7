/*
 * Exercises the shared path graph: each test clears it with fresh(), lays lines with
 * addMainPathByLine, then checks either the segment list as one sorted string via shape() or a
 * walk via route(). route adds a temporary single node at each end and removes both after the
 * query, so one map can answer several routes in a row.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

// Map.instance is one graph for the whole process: these tests share the host's collection.
[Collection("Host")]
public class MapTests
{
    static Map fresh()
    {
        Map.instance.clear();
        return Map.instance;
    }

    /// <summary>
    /// The 0.## format rounds to two places, so an end at y 0.004 prints as (15,0), the same as one
    /// at exactly 0.
    /// </summary>
    static string str(Vector3 p) => string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.##})", p.x, p.y);

    // Every segment as "(x,y)-(x,y)", ends and segments in ordinal order.
    static string shape(Map map)
    {
        // Sorting both ends makes a segment read the same whichever way it was added; ordinal
        // order puts "(10,0)" before "(5,0)" because '1' sorts before '5', hence the order of the
        // expected strings.
        return string.Join(" ", map.segments
            .Select(s => string.Join("-", s.Select(p => str(p)).OrderBy(t => t, StringComparer.Ordinal)))
            .OrderBy(t => t, StringComparer.Ordinal));
    }

    /// <summary>
    /// Points are read before the end nodes are removed; the assert ties the bool to the points, so
    /// a failed route comes back as null.
    /// </summary>
    static Vector3[] route(Map map, Vector2 from, Vector2 to, Vector2 offset = default)
    {
        Map.Node head = map.addSingleNode(from);
        Map.Node tail = map.addSingleNode(to);
        Vector3[] pts;
        bool ok = map.getShortestPathPoints(head, tail, out pts, offset);
        map.removeSingleNode(head);
        map.removeSingleNode(tail);
        Assert.Equal(ok, pts != null);
        return pts;
    }

    [Fact]
    public void LinesThatTouchOrCrossAreJoined()
    {
        Map map = fresh();
        map.addMainPathByLine(new Vector2(0, 0), new Vector2(10, 0));
        map.addMainPathByLine(new Vector2(10, 0), new Vector2(20, 0));     // end to end
        map.addMainPathByLine(new Vector2(5, -1), new Vector2(5, 1));      // crosses
        map.addMainPathByLine(new Vector2(15, 0.004f), new Vector2(15, 2)); // end within 0.01
        map.addMainPathByLine(new Vector2(30, 0), new Vector2(40, 0));     // apart

        // Each crossing and each end landing on another line splits it there: 0..10 breaks at 5,
        // the cross breaks at (5,0) into two, 10..20 breaks at 15, and the far line stays whole.
        Assert.Equal("(0,0)-(5,0) (10,0)-(15,0) (10,0)-(5,0) (15,0)-(15,2) (15,0)-(20,0) (30,0)-(40,0) (5,-1)-(5,0) (5,0)-(5,1)",
            shape(map));
        Assert.Equal("(5,-0.5) (5,0) (10,0) (15,0) (15,1.5)",
            string.Join(" ", route(map, new Vector2(5, -0.5f), new Vector2(15, 1.5f)).Select(str)));
        Assert.Null(route(map, new Vector2(1, 0), new Vector2(35, 0)));     // no route: false, null points
    }

    [Fact]
    public void PointBelowFindsTheFirstPathUnderIt()
    {
        Map map = fresh();
        map.addMainPathByLine(new Vector2(0, 0), new Vector2(10, 0));
        map.addMainPathByLine(new Vector2(0, 3), new Vector2(10, 3));
        map.addMainPathByLine(new Vector2(12, 0), new Vector2(16, 2));      // slope
        Vector2 hit = new Vector2();

        Assert.True(map.getVerticalLineIntersection(new Vector2(4, 2.5f), ref hit));
        Assert.Equal(new Vector2(4, 0), hit);
        // A foot on the upper floor, lifted 0.01 as Character.moveTo does, finds its own floor.
        Assert.True(map.getVerticalLineIntersection(new Vector2(4, 3 + 0.01f), ref hit));
        Assert.Equal(3f, hit.y, 4);
        // On the slope from (12,0) to (16,2), x 14 is 2/4 of the way along, so y is 1.
        Assert.True(map.getVerticalLineIntersection(new Vector2(14, 5), ref hit));
        Assert.Equal(1f, hit.y, 4);
        hit = new Vector2(7, 7);
        Assert.False(map.getVerticalLineIntersection(new Vector2(4, -0.001f), ref hit));
        // x 11 falls in the gap between the flat line ending at 10 and the slope starting at 12,
        // so nothing lies below.
        Assert.False(map.getVerticalLineIntersection(new Vector2(11, 5), ref hit));
        Assert.Equal(new Vector2(7, 7), hit);                                 // untouched on a miss
        // The door variant also takes the nearest path just above.
        Assert.True(map.getVerticalLineIntersectionEx(new Vector2(4, -0.001f), ref hit));
        Assert.Equal(new Vector2(4, 0), hit);
        // From y 2.9 the floor 0.1 above is returned, not the one 2.9 below.
        Assert.True(map.getVerticalLineIntersectionEx(new Vector2(4, 2.9f), ref hit));
        Assert.Equal(3f, hit.y, 4);
    }

    [Fact]
    public void RouteClimbsTheStairBetweenFloorsAndAddsTheOffset()
    {
        Map map = fresh();
        map.addMainPathByLine(new Vector2(0, 0), new Vector2(10, 0));
        map.addMainPathByLine(new Vector2(0, 3), new Vector2(10, 3));
        map.addMainPathByLine(new Vector2(6, 3), new Vector2(8, 0));        // stair top, bottom

        Vector3[] pts = route(map, new Vector2(1, 0), new Vector2(2, 3), new Vector2(0, 0.5f));
        // The walk goes right to the stair bottom at x 8, up to its top at x 6, then left on the
        // upper floor; each point, both ends included, is raised by the 0.5 offset.
        Assert.Equal(new[] { new Vector3(1, 0.5f), new Vector3(8, 0.5f), new Vector3(6, 3.5f), new Vector3(2, 3.5f) }, pts);
    }

    [Fact]
    public void ClosedDoorBlocksTheWayAndOpenOneLetsThrough()
    {
        foreach (bool closed in new[] { true, false })
        {
            // A fresh map per pass, as the door nodes are never removed.
            Map map = fresh();
            map.addMainPathByLine(new Vector2(0, 0), new Vector2(10, 0));
            map.addMainPathByLine(new Vector2(0, 0), new Vector2(0, 3));     // a way round the left only
            map.addSingleNode(new Vector2(4, 0), closed);
            map.addSingleNode(new Vector2(6, 0), closed);

            Vector3[] pts = route(map, new Vector2(0, 2), new Vector2(9, 0));
            if (closed)
            {
                Assert.Null(pts);
                Assert.NotNull(route(map, new Vector2(0, 2), new Vector2(3, 0)));  // this side is free
            }
            else
            {
                // With the doors open, the walk is the start on the upright line plus four points
                // on the floor.
                Assert.Equal(new[] { 2f, 0f, 0f, 0f, 0f }, pts.Select(p => p.y).ToArray());
            }
        }
    }

    [Fact]
    public void SingleNodesSplitAndJoinBack()
    {
        Map map = fresh();
        map.addMainPathByLine(new Vector2(0, 0), new Vector2(10, 0));
        map.addMainPathByLine(new Vector2(5, 0), new Vector2(5, 3));
        string before = shape(map);

        Assert.Null(map.addSingleNode(new Vector2(3, 1)));                  // on no path
        map.removeSingleNode(null);
        Map.Node a = map.addSingleNode(new Vector2(2, 0));
        Map.Node b = map.addSingleNode(new Vector2(3, 0));                  // splits a's piece
        Map.Node c = map.addSingleNode(new Vector2(5, 0));                  // at the junction
        // a and b cut the floor into (0,0)-(2,0), (2,0)-(3,0) and (3,0)-(5,0), and the node at the
        // junction adds a zero-length (5,0)-(5,0) segment.
        Assert.Equal("(0,0)-(2,0) (10,0)-(5,0) (2,0)-(3,0) (3,0)-(5,0) (5,0)-(5,0) (5,0)-(5,3)", shape(map));
        // Removing in an order other than the reverse of adding still joins the pieces back into
        // the original shape.
        map.removeSingleNode(a);
        map.removeSingleNode(c);
        map.removeSingleNode(b);
        Assert.Equal(before, shape(map));
    }
}
