/*
 * Defines the scene background part, which sets its id and type when constructed.
 */
using UnityEngine;

//
// Summary:
//     背景类
[AddComponentMenu("场景/背景")]
public class Background : Part
{
    public Background()
    {
        partId = 10000;
        m_type = Type.BACKGROUND;
    }
}
