using System;

/// <summary>
/// 角色属性数据
/// The order of the fields below is the table index: AttributeFunction SubType / RelatedType and
/// ConditionFunction SubCon address a field by its position (ReflectionData.getFieldValue), so
/// fields may be appended but never reordered or inserted. Index 0 is Gender, which no table
/// targets, since type 0 means "none" there. All fields are float (read as getFieldValue<float>).
/// </summary>
[Serializable]
public class CharacterData : ReflectionData
{
    public float Gender;            // 0  性别 (0/1; not a table target)
    public float Age;               // 1  年龄
    public float Money;             // 2  金钱
    public float Energy;            // 3  体力
    public float H_Energy_Max;      // 4  高效体力上限
    public float M_Energy_Max;      // 5  中效体力上限
    public float L_Energy_Max;      // 6  低效体力上限
    public float H_Efficiency;      // 7  高效率 (percent)
    public float M_Efficiency;      // 8  中效率
    public float L_Efficiency;      // 9  低效率
    public float NowEnergyRate = 100; // 10 当前效率 (percent; full until the first energy cost picks a band)
    public float EI;                // 11 性格 外向/内向 (sign)
    public float SN;                // 12 性格 感觉/直觉
    public float FT;                // 13 性格 情感/思考
    public float PJ;                // 14 性格 知觉/判断
    public float Constitution;      // 15 体质
    public float Wisdom;            // 16 智力
    public float Charisma;          // 17 魅力
    public float Survival;          // 18 生存 (0..Player.MaxSurvival, 0 = death)
    public float Hunger;            // 19 饥饿
    public float Sleep;             // 20 睡眠
    public float Clean;             // 21 清洁
    public float EnvironmentNeed;   // 22 环境
    public float Happiness;         // 23 快乐 (0..Player.MaxHappiness)
    public float Amusement;         // 24 娱乐
    public float Feeling;           // 25 感情
    public float Sexuality;         // 26 性
    public float MaleSex;           // 27 对男性的兴趣
    public float FemaleSex;         // 28 对女性的兴趣
    public float Nutrition;         // 29 营养
    public float Z_Constitution;    // 30 体质天赋
    public float Z_Wisdom;          // 31 智力天赋
    public float Z_Charisma;        // 32 魅力天赋
}
