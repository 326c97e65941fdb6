/*
 * xUnit tests of CLicenseManager covering the mapping of native error numbers, how the Features
 * setter appends and stops, clearing, repeated disposal, checkout results with no server, with an
 * unreachable server and with an out-of-range index, the open and close counts of the library
 * managers, and the exception message.
 */
using System;
using System.Collections;
using custom_exception;
using flex_licensing;
using Xunit;

public class CLicenseManagerTests
{
    /// <summary>
    /// Only the listed negatives are remapped, with -1 giving 3281 and -170, -600, -601 and -602
    /// giving 3450 to 3453. Zero, positive values and other negatives such as -5000 come back
    /// unchanged.
    /// </summary>
    [Theory]
    [InlineData(-1, 3281)]
    [InlineData(-170, 3450)]
    [InlineData(-600, 3451)]
    [InlineData(-601, 3452)]
    [InlineData(-602, 3453)]
    [InlineData(0, 0)]
    [InlineData(7, 7)]
    [InlineData(-5000, -5000)]
    public void GetErrorCodeMapsNativeErrors(int native, int code)
    {
        Assert.Equal(code, new CLicenseManager().GetErrorCode(native));
    }

    [Fact]
    public void FeaturesReadBackInOrderAndSettingAdds()
    {
        var manager = new CLicenseManager();
        manager.Features = new ArrayList { "alpha", "beta", "gamma" };
        Assert.Equal(new object[] { "alpha", "beta", "gamma" }, manager.Features.ToArray());
        // Setting Features appends instead of replacing, so the three earlier entries stay and
        // "delta" becomes the fourth.
        manager.Features = new ArrayList { "delta" };
        Assert.Equal(new object[] { "alpha", "beta", "gamma", "delta" }, manager.Features.ToArray());
        manager.Dispose();
    }

    [Fact]
    public void FeaturesSurviveTheStorageGrowing()
    {
        var manager = new CLicenseManager();
        var expected = new ArrayList();
        // Adds twenty features one call at a time and expects all of them back in the order they
        // were added.
        for (int i = 0; i < 20; i++)
        {
            expected.Add("feature" + i);
            manager.Features = new ArrayList { "feature" + i };
        }
        Assert.Equal(expected.ToArray(), manager.Features.ToArray());
        manager.Dispose();
    }

    [Fact]
    public void ClearFeaturesLeavesNoneAndAddingGoesOn()
    {
        var manager = new CLicenseManager();
        manager.Features = new ArrayList { "alpha", "beta" };
        manager.ClearFeatures();
        Assert.Empty(manager.Features);
        manager.Features = new ArrayList { "gamma" };
        Assert.Equal(new object[] { "gamma" }, manager.Features.ToArray());
        manager.Dispose();
    }

    [Fact]
    public void NonStringFeatureThrowsAfterTheStringsBeforeIt()
    {
        var manager = new CLicenseManager();
        // The setter adds items in order until the non-string 5 throws, so "alpha" stays and
        // "beta" is never added.
        Assert.Throws<InvalidCastException>(() => manager.Features = new ArrayList { "alpha", 5, "beta" });
        Assert.Equal(new object[] { "alpha" }, manager.Features.ToArray());
        manager.Dispose();
    }

    [Fact]
    public void DisposeTwiceIsHarmless()
    {
        var manager = new CLicenseManager();
        manager.Features = new ArrayList { "alpha" };
        manager.SetHostName("27000@localhost");
        manager.SetUserName("1.0");
        manager.AcquireLicense(0);
        manager.Dispose();
        // A second Dispose after a full set-up and checkout must not throw.
        manager.Dispose();
    }

    [Fact]
    public void CheckoutIsRefusedWhenTheServerCannotBeReached()
    {
        var manager = new CLicenseManager();
        manager.Features = new ArrayList { "alpha" };
        manager.SetHostName("27000@localhost");
        // Against an unreachable port@host the checkout returns -15, which maps to 3295, and a
        // second try gives -15 again.
        Assert.Equal(-15, manager.AcquireLicense(0));
        Assert.Equal(3295, manager.GetErrorCode(-15));
        Assert.Equal(-15, manager.AcquireLicense(0));
        manager.Dispose();
    }

    [Fact]
    public void CheckoutWithoutAServerIsRefused()
    {
        var manager = new CLicenseManager();
        manager.Features = new ArrayList { "alpha" };
        // With no host set, checkout returns -1, which the theory above maps to 3281.
        Assert.Equal(-1, manager.AcquireLicense(0));
        manager.Dispose();
    }

    [Fact]
    public void CheckoutOfAnIndexOutsideTheFeaturesGivesMinus600()
    {
        var manager = new CLicenseManager();
        manager.Features = new ArrayList { "alpha" };
        // Index 3 and index -1 both lie outside the one-entry list and give -600.
        Assert.Equal(-600, manager.AcquireLicense(3));
        Assert.Equal(-600, manager.AcquireLicense(-1));
        manager.Dispose();
    }

    [Fact]
    public void ManagersOpenAndCloseOnce()
    {
        // The first mterminate after minitialize reports 1 and a second reports 0.
        Assert.Equal(1, CLicenseManager.minitialize());
        Assert.Equal(1, CLicenseManager.mterminate());
        Assert.Equal(0, CLicenseManager.mterminate());
    }

    [Fact]
    public void CreateExceptionCarriesCodeClassNamespaceAndTrace()
    {
        // -15 becomes 3295 in the message, next to the class, the namespace and the trace text.
        CCustomException exception = new CLicenseManager().CreateException(-15, "AcquireLicense", "at step 2");
        Assert.Contains("3295", exception.Message);
        Assert.Contains("CLicenseManager", exception.Message);
        Assert.Contains("flex_licensing", exception.Message);
        Assert.Contains("at step 2", exception.Message);
    }
}
