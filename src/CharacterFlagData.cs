using System.Collections.Generic;

/// <summary>
/// 角色的标记数据 (Player.xml_onSave writes it by hand, element by element)
/// </summary>
public class CharacterFlagData
{
    // 事件ID -> 发生次数
    public Dictionary<int, int> eventCount = new Dictionary<int, int>();
    // 非0时不能切换场景
    public int canNotChangeScene;
}
