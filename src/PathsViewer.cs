using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 路径显示
/// Shows the Map's segments while visible and active (GameSceneMaker sets visible, the editor turns the
/// object on and off). Drawing here is keeping the segments shown this frame in lines, a read-only list
/// the host prints as the visible path lines; it is empty while not visible.
/// </summary>
public class PathsViewer : MonoBehaviour
{
    public bool visible = true;

    private List<Vector2[]> m_lines = new List<Vector2[]>();

    public IReadOnlyList<Vector2[]> lines
    {
        get { return m_lines; }
    }

    private void Update()
    {
        // Re-read each frame: the editor's map follows dragged parts.
        m_lines = visible ? Map.instance.segments : new List<Vector2[]>();
    }
}
