/*
 * A road part that works out its span on Awake. Its width is the BoxCollider2D's x size times the
 * x scale, and left and right lie half a width either side of offset, turned by the z rotation and
 * placed relative to the position.
 */
using UnityEngine;
using System.IO;


//
// Summary:
//     路面类
[AddComponentMenu("场景/路面")]
public class Road : Part
{
    public float width;
    private BoxCollider2D bc;
    public Vector3 left = new Vector3();
    public Vector3 right = new Vector3();
    public Vector3 offset = new Vector3();

    public Road()
    {
        partId = 1000;
        m_type = Type.ROAD;
    }

    private void Awake()
    {
        bc = GetComponent< BoxCollider2D >();	
        _onInit();
    }
    private void Start () {
	}
	
	private void Update () {
	}

    public void getLine(ref Vector2 p0, ref Vector2 p1)
    {
        
    }
    protected override void _onInit()
    {
        // Example: size.x 2 and scale 3 give width 6; with offset zero and no rotation, left and
        // right lie 3 units either side of the position.
        width = bc.size.x * transform.localScale.x;

        Vector3 tempv = new Vector3(width * 0.5f, 0f, 0f);

        left = Func.vectorRotate((offset - tempv),transform.eulerAngles.z) + transform.position;
        right = Func.vectorRotate((offset + tempv), transform.eulerAngles.z) + transform.position;
    }
    protected override void _onLoad(BinaryReader reader)
    {

    }
    protected override void _onSave(BinaryWriter writer)
    {

    }
}
