using System.Drawing;
using LogicNP.EZShellExtensions;
using TellaLor;
using Xunit;

namespace ShellExtensions.Tests
{
  public class IconTests
  {
    private static void AssertIcons(string _szFile, int _iSmallArgb, int _iLargeArgb)
    {
      Icon oSmall, oLarge;
      Assert.True(new BS4IconExt().GetIcons(_szFile, out oSmall, out oLarge));
      using (Bitmap oSmallBitmap = oSmall.ToBitmap())
      using (Bitmap oLargeBitmap = oLarge.ToBitmap())
      {
        Assert.Equal(new Size(16, 16), oSmallBitmap.Size);
        Assert.Equal(new Size(64, 64), oLargeBitmap.Size);
        Assert.Equal(_iSmallArgb, oSmallBitmap.GetPixel(8, 8).ToArgb());
        Assert.Equal(_iLargeArgb, oLargeBitmap.GetPixel(32, 32).ToArgb());
      }
    }

    [Fact]
    public void OneExtensionNamesGetTheBuiltInPlainOrPrivateKeyIcons()
    {
      AssertIcons("/data/a.bbe", Color.FromArgb(255, 128, 0).ToArgb(), Color.FromArgb(255, 160, 64).ToArgb());
      AssertIcons("/data/a.bbpk", Color.FromArgb(128, 0, 128).ToArgb(), Color.FromArgb(160, 64, 160).ToArgb());
    }
  }
}
