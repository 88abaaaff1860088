/*
 * Unit tests for the fixed-point number type, its three-part vector and the seeded randomizer.
 * Doubles are converted to Fix64 and compared either exactly or within a tolerance through Near.
 * The cases cover rounding and sign rules, the accuracy of square root, tangent and two-argument
 * arctangent, the round trip through text, vector products, and how repeatable the randomizer is
 * for a seed.
 */
using System;
using FixMath.NET;
using Xunit;

public class FixMathTests
{
    /// <summary>
    /// The allowed gap is the larger of the given absolute tolerance and 1e-7 of the expected
    /// value. For Sqrt(1e9), about 31622.78, the relative bound of 0.0032 outweighs the 1e-4 passed
    /// in.
    /// </summary>
    private static void Near(double expected, Fix64 actual, double tolerance = 1e-8)
    {
        Assert.InRange((double)(float)actual, expected - Math.Max(tolerance, Math.Abs(expected) * 1e-7), expected + Math.Max(tolerance, Math.Abs(expected) * 1e-7));
    }

    [Fact]
    public void ArithmeticKeepsSignsAndFractions()
    {
        Assert.Equal((Fix64)(-0.375), (Fix64)1.5 * (Fix64)(-0.25));
        Assert.Equal((Fix64)(-6), (Fix64)(-1.5) / Fix64.Quarter);
        Assert.Equal((Fix64)2.5, Fix64.Abs((Fix64)(-2.5)));
        Assert.Equal(-1, Fix64.Sign((Fix64)(-0.1)));
        Assert.Equal((Fix64)(-3), Fix64.Floor((Fix64)(-2.5)));
        Assert.Equal((Fix64)(-2), Fix64.Ceiling((Fix64)(-2.5)));
        Assert.Equal((Fix64)3, Fix64.Ceiling((Fix64)2.01));
        // Since 2.5 rounds to 2 and 3.5 rounds to 4, a tie goes to the even neighbour.
        Assert.Equal((Fix64)2, Fix64.Round((Fix64)2.5));
        Assert.Equal((Fix64)4, Fix64.Round((Fix64)3.5));
        // Conversion to int drops the fraction toward zero, so -2.75 gives -2 where Floor gives
        // -3.
        Assert.Equal(-2, (int)(Fix64)(-2.75));
        Assert.Equal(Fix64.Zero, Fix64.Epsilon / (Fix64)2);
        Assert.Throws<DivideByZeroException>(() => Fix64.One / Fix64.Zero);
    }

    [Fact]
    public void SqrtTanAndAtan2AreAccurateInEveryQuadrant()
    {
        Near(Math.Sqrt(2), Fix64.Sqrt((Fix64)2));
        Near(1.0 / 1024, Fix64.Sqrt((Fix64)(1.0 / 1024 / 1024)));
        Near(Math.Sqrt(1e9), Fix64.Sqrt((Fix64)1e9), 1e-4);
        Near(Math.Tan(0.3), Fix64.Tan((Fix64)0.3));
        Near(Math.Tan(-1.2), Fix64.Tan((Fix64)(-1.2)));
        // Together the signs of y and x cover all four quadrants, with a tiny x and a large
        // negative x as the extremes.
        foreach (double y in new[] { 1.0, -1.0, 0.2, -7.5 })
        {
            foreach (double x in new[] { 2.0, -2.0, 0.01, -30.0 })
            {
                Near(Math.Atan2(y, x), Fix64.Atan2((Fix64)y, (Fix64)x));
            }
        }
        Near(Math.PI / 2, Fix64.Atan2(Fix64.One, Fix64.Zero));
    }

    [Fact]
    public void InputStringNumbersParseBackToTheSameValue()
    {
        foreach (double value in new[] { 240.0, -37.25, 0.2, -1e-9, 123456.789 })
        {
            Fix64 number = (Fix64)value;
            Assert.Equal(number, Fix64.ParseFix64(number.ToString()));
            // The printed form, cut to at most ten characters, is a shorter decimal. It must parse
            // the same way twice and land within 1e-6 of the source value.
            string cut = number.ToString().Substring(0, Math.Min(10, number.ToString().Length));
            Assert.Equal(Fix64.ParseFix64(cut), Fix64.ParseFix64(cut));
            Near(value, Fix64.ParseFix64(cut), 1e-6);
        }
        Assert.ThrowsAny<Exception>(() => Fix64.ParseFix64("na"));
    }

    [Fact]
    public void VectorsCompareByValue()
    {
        VecFixed3 a = new VecFixed3(1, 2, 3);
        Assert.True(a == new VecFixed3(1, 2, 3));
        Assert.True(a - a == VecFixed3.zero);
        Assert.Equal((Fix64)14, a.dotProductValue(a));
        // Dot multiplies component by component and gives (1, 4, 9), while dotProductValue sums
        // those products to 14.
        Assert.Equal(new VecFixed3(1, 4, 9), a.Dot(a));
        Near(1, new VecFixed3(3, 0, 4).Normalized().Magnitude());
        Assert.Equal(VecFixed3.zero, VecFixed3.zero.Normalized());
    }

    [Fact]
    public void RandomizerRepeatsForASeedAndExcludesTheUpperBound()
    {
        Randomizer first = new Randomizer(12345), second = new Randomizer(12345);
        bool sawEleven = false, sawTwelve = false;
        for (int i = 0; i < 200; i++)
        {
            // Next(11, 13) may give only 11 or 12, and both must appear in 200 draws, so the lower
            // bound is reached and the upper bound is excluded.
            int n = first.Next(11, 13);
            Assert.Equal(n, second.Next(11, 13));
            Assert.InRange(n, 11, 12);
            sawEleven |= n == 11;
            sawTwelve |= n == 12;
            Fix64 f = first.NextFix64();
            Assert.Equal(f, second.NextFix64());
            Assert.True(f >= Fix64.Zero && f < Fix64.One);
        }
        Assert.True(sawEleven && sawTwelve);
        // When both bounds are equal, that bound comes back.
        Assert.Equal(66, first.Next(66, 66));
        Assert.NotEqual(new Randomizer(1).Next(0, 1000000), new Randomizer(2).Next(0, 1000000));
    }
}
