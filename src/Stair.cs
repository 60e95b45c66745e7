using UnityEngine;

//
// Summary:
//     楼梯类: a walkable line from top to bottom
[AddComponentMenu("场景/楼梯")]
public class Stair : Part
{
    private BoxCollider2D bc;
    public Vector3 top = new Vector3();
    public Vector3 bottom = new Vector3();

    public Stair()
    {
        partId = 2000;
        m_type = Type.STAIR;
    }

    private void Awake()
    {
        bc = GetComponent<BoxCollider2D>();
        _onInit();
    }

    protected override void _onInit()
    {
        // The ends of the collider's vertical centre line, scaled and turned by the z rotation
        // as Road does for its left and right.
        Vector3 scale = transform.localScale;
        Vector3 center = new Vector3(bc.offset.x * scale.x, bc.offset.y * scale.y, 0f);
        Vector3 tempv = new Vector3(0f, bc.size.y * scale.y * 0.5f, 0f);

        top = Func.vectorRotate(center + tempv, transform.eulerAngles.z) + transform.position;
        bottom = Func.vectorRotate(center - tempv, transform.eulerAngles.z) + transform.position;
    }
}
