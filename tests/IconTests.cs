/*
 * Checks the icon handler's small and large icons by sampling pixel colours. Names with one
 * extension get 64 px large icons in a single colour, with plain and private-key variants. Names
 * with an inner type get 48 px large icons that are white at the top-left and carry a badge colour
 * near the bottom-right corner.
 */
using System.Drawing;
using TellaLor;
using Xunit;

namespace ShellExtensions.Tests
{
  public class IconTests
  {
    private static readonly Color ms_oWhite = Color.FromArgb(255, 255, 255);

    /// <summary>
    /// The small icon is always 16x16 and sampled at its centre; the large icon is sampled at (4,
    /// 4) and at 4 px in from its bottom-right.
    /// </summary>
    private static void AssertIcons(string _szFile, int _iLargeSize, Color _oSmall, Color _oLargeTopLeft, Color _oLargeCorner)
    {
      Icon oSmall, oLarge;
      Assert.True(new BS4IconExt().GetIcons(_szFile, out oSmall, out oLarge));
      using (Bitmap oSmallBitmap = oSmall.ToBitmap())
      using (Bitmap oLargeBitmap = oLarge.ToBitmap())
      {
        Assert.Equal(new Size(16, 16), oSmallBitmap.Size);
        Assert.Equal(new Size(_iLargeSize, _iLargeSize), oLargeBitmap.Size);
        Assert.Equal(_oSmall.ToArgb(), oSmallBitmap.GetPixel(8, 8).ToArgb());
        Assert.Equal(_oLargeTopLeft.ToArgb(), oLargeBitmap.GetPixel(4, 4).ToArgb());
        Assert.Equal(_oLargeCorner.ToArgb(), oLargeBitmap.GetPixel(_iLargeSize - 4, _iLargeSize - 4).ToArgb());
      }
    }

    [Fact]
    public void OneExtensionNamesGetTheBuiltInPlainOrPrivateKeyIcons()
    {
      Color oIco64 = Color.FromArgb(255, 160, 64), oIco64PKey = Color.FromArgb(160, 64, 160);
      AssertIcons("/data/a.bbe", 64, Color.FromArgb(255, 128, 0), oIco64, oIco64);
      AssertIcons("/data/a.bbpk", 64, Color.FromArgb(128, 0, 128), oIco64PKey, oIco64PKey);
    }

    [Fact]
    public void InnerTypeNamesGetThatTypesIconsWithThePlainOrPrivateKeyBadge()
    {
      // The inner-type icon stays white at the top-left, and only the badge colour tells .bbe
      // apart from .bbpk.
      AssertIcons("/data/report.pdf.bbe", 48, Color.FromArgb(0, 200, 200), ms_oWhite, Color.FromArgb(0, 140, 140));
      AssertIcons("/data/a.pdf.bbpk", 48, Color.FromArgb(230, 230, 0), ms_oWhite, Color.FromArgb(160, 160, 0));
    }
  }
}
