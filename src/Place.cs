using UnityEngine;

//
// Summary:
//     位置类: a spot that offers the actions of the goods placed on it
[AddComponentMenu("场景/位置")]
public class Place : Part
{
    // 当前放置的物品, null 为空
    public Goods currentGoods;

    public Place()
    {
        partId = 4000;
        m_type = Type.PLACE;
    }
}
