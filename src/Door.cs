using UnityEngine;

//
// Summary:
//     门类: GameScene.buildMap puts a map node under each of its two edges
[AddComponentMenu("场景/门")]
public class Door : Part
{
    // 门脚相对门中心的偏移 (y is how far below the door's position the floor is)
    public Vector2 posOffset;
    public float width;
    // 关着的门, 其节点不能通过
    public bool isClosed;
    public Map.Node leftNode;
    public Map.Node rightNode;

    public Door()
    {
        partId = 3000;
        m_type = Type.DOOR;
    }
}
