using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 路径显示
/// Shows the Map's segments while visible and active (GameSceneMaker sets visible, the editor turns the
/// object on and off). Drawing here is handing the map's current segments to the host, which prints
/// them as the visible path lines; empty while not visible.
/// </summary>
public class PathsViewer : MonoBehaviour
{
    public bool visible = true;

    public List<Vector2[]> lines
    {
        get { return visible ? Map.instance.segments : new List<Vector2[]>(); }
    }
}
