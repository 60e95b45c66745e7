/*
 * Pins the static Func helpers with fixed inputs: hour ranges that may wrap, the packed min/max
 * split, inclusive condition ranges, a ratio held between percentage bounds, and three easing
 * curves.
 */
using Xunit;

// Func's rules that the tables and the movement rely on.
public class FuncTests
{
    /// <summary>
    /// When min is greater than max the range wraps past midnight: 22..5 takes 22 and 5 but not 12.
    /// </summary>
    [Theory]
    [InlineData(10, 8, 18, true)]
    [InlineData(19, 8, 18, false)]
    [InlineData(22, 22, 5, true)]   // wraps past midnight, both ends inclusive
    [InlineData(5, 22, 5, true)]
    [InlineData(12, 22, 5, false)]
    public void CheckTimeLogic_InclusiveAndWrapping(int value, int min, int max, bool expected)
    {
        Assert.Equal(expected, Func.CheckTimeLogic(value, min, max));
    }

    [Fact]
    public void SplitNumToMinAndMax_UnpacksMinTimes10000PlusMax()
    {
        float lo, hi;
        // 200100 = 20 * 10000 + 100.
        Func.SplitNumToMinAndMax(200100f, out lo, out hi);
        Assert.Equal((20f, 100f), (lo, hi));
    }

    [Fact]
    public void CheckConLogic_InclusiveRange_IntModeRounds()
    {
        // The last argument picks integer mode: 2.9999 rounds to 3 and falls within 3..3, while
        // 50.5 in float mode is just past 50.
        Assert.True(Func.CheckConLogic(50f, 0f, 50f, false));
        Assert.False(Func.CheckConLogic(50.5f, 0f, 50f, false));
        Assert.False(Func.CheckConLogic(1f, 0f, 0f, true));
        Assert.True(Func.CheckConLogic(2.9999f, 3f, 3f, true));
    }

    [Theory]
    [InlineData(30f, 20f, 50f, 120f, 1.2f)]    // held at the upper bound
    [InlineData(5f, 20f, 50f, 120f, 0.5f)]     // held at the lower bound
    [InlineData(100f, 20f, 0f, 0f, 5f)]        // 0 bounds: no limit
    public void GetRateBetweenTwoBorder_KeptWithinPercentBounds(float value, float border, float minP, float maxP, float expected)
    {
        // The ratio is value / border: 30 / 20 = 1.5 is held at 120%, 5 / 20 = 0.25 is raised to
        // 50%, and 100 / 20 = 5 is kept because both bounds are 0.
        Assert.Equal(expected, Func.GetRateBetweenTwoBorder(value, border, minP, maxP), 4);
    }

    [Fact]
    public void Curves_RiseFrom0To1_AndHoldPastTheBuffer()
    {
        // Each curve takes the elapsed time and the length of its easing part.
        var curves = new System.Func<float, float, float>[] { Func.curve_fastSlow, Func.curve_slowFast, Func.curve_slowFastSlow };
        foreach (var c in curves)
        {
            Assert.Equal(0f, c(0f, 1f), 5);
            Assert.Equal(1f, c(1f, 1f), 5);
            float last = 0;
            for (float t = 0.1f; t <= 1f; t += 0.1f)
            {
                Assert.True(c(t, 1f) >= last);
                last = c(t, 1f);
            }
            Assert.Equal(1f, c(0.5f, 0.25f), 5);   // past the first buffer part: full
            Assert.Equal(1f, c(0f, 0f), 5);        // no buffer: no easing
        }
        // At the midpoint fastSlow is already above the straight line and slowFast is still below
        // it.
        Assert.True(Func.curve_fastSlow(0.5f, 1f) > 0.5f);
        Assert.True(Func.curve_slowFast(0.5f, 1f) < 0.5f);
    }
}
