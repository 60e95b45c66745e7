using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 通用函数
/// </summary>
public static class Func
{
    // 掩码中是否有该位 (bitwise and)
    public static bool IsSomeValueInMask(int value, int mask)
    {
        return (value & mask) != 0;
    }

    // 概率判定: passes chance times out of total (Random.Range with ints excludes total)
    public static bool ChancePass(int chance, int total)
    {
        return Random.Range(0, total) < chance;
    }

    // 随机非零数: the personality axes only use the sign; the range is -100..-1 and 1..100
    public static float RandomNumberExclusiveZero()
    {
        int n = Random.Range(1, 101);
        return Random.Range(0, 2) == 0 ? -n : n;
    }

    // 随机天赋: a percent around 100 (50..150), so a table that relates an effect to it
    // with border 100 scales the effect by 0.5..1.5
    public static float RandomAptitude()
    {
        return Random.Range(50, 151);
    }

    // 去掉列表中所有的0 (returns a new list)
    public static List<int> RemoveAllZeroFromIntList(List<int> list)
    {
        List<int> result = new List<int>();
        foreach (int i in list)
        {
            if (i != 0)
            {
                result.Add(i);
            }
        }
        return result;
    }

    // 限制在 0 ~ max
    public static float ControlValueBetweenZeroToMax(float value, float max)
    {
        return Mathf.Clamp(value, 0, max);
    }

    /// <summary>
    /// 条件判定: min <= value <= max, both ends inclusive (a bound of 0 is a real bound
    /// here, so "faceAgeType is 0" is min 0 max 0). isInt: the value is an id or a count, so value
    /// and bounds are compared as whole numbers.
    /// </summary>
    public static bool CheckConLogic(float value, float min, float max, bool isInt)
    {
        if (isInt)
        {
            int v = Mathf.RoundToInt(value);
            return v >= Mathf.RoundToInt(min) && v <= Mathf.RoundToInt(max);
        }
        return value >= min && value <= max;
    }

    /// <summary>
    /// 时间判定: inclusive; when min > max the range wraps, e.g. hours 22..5 is 22,23,0..5
    /// </summary>
    public static bool CheckTimeLogic(int value, int min, int max)
    {
        if (min <= max)
        {
            return value >= min && value <= max;
        }
        return value >= min || value <= max;
    }

    /// <summary>
    /// 一个表格数值拆成上下限: packed as num = min * 10000 + max (both 0..9999, whole
    /// numbers); 0 means no bound on that side. e.g. 200100 gives min 20, max 100.
    /// </summary>
    public static void SplitNumToMinAndMax(float num, out float min, out float max)
    {
        int n = Mathf.RoundToInt(num);
        min = n / 10000;
        max = n % 10000;
    }

    /// <summary>
    /// 两个边界之间的比例: value / border, kept within minPercent% and maxPercent% (0 = no bound on
    /// that side). e.g. value 30, border 20, bounds 50 and 120 give 1.2.
    /// </summary>
    public static float GetRateBetweenTwoBorder(float value, float border, float minPercent, float maxPercent)
    {
        float rate = value / border;
        if (minPercent != 0 && rate < minPercent / 100f)
        {
            rate = minPercent / 100f;
        }
        if (maxPercent != 0 && rate > maxPercent / 100f)
        {
            rate = maxPercent / 100f;
        }
        return rate;
    }

    // 绕z轴旋转 degrees 度
    public static Vector3 vectorRotate(Vector3 v, float degrees)
    {
        float r = degrees * Mathf.Deg2Rad;
        float c = Mathf.Cos(r);
        float s = Mathf.Sin(r);
        return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
    }

    /// <summary>
    /// 缓动曲线: rising from 0 (t 0) to 1 over the first buffer part of t (t and buffer are
    /// fractions, 0..1), then 1; with buffer 1 the ease spans the whole of t. A buffer of 0 means
    /// no easing (1). fastSlow eases out, slowFast eases in, slowFastSlow eases in and out.
    /// </summary>
    private static float _bufferProgress(float t, float buffer)
    {
        if (buffer <= 0)
        {
            return 1;
        }
        return Mathf.Clamp01(t / buffer);
    }

    public static float curve_fastSlow(float t, float buffer)
    {
        float u = 1 - _bufferProgress(t, buffer);
        return 1 - u * u;
    }

    public static float curve_slowFast(float t, float buffer)
    {
        float u = _bufferProgress(t, buffer);
        return u * u;
    }

    public static float curve_slowFastSlow(float t, float buffer)
    {
        float u = _bufferProgress(t, buffer);
        return u * u * (3 - 2 * u);
    }
}
