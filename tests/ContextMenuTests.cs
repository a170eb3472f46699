/*
 * Tests which menu items a selection gets, the encrypt switch read from the registry, and how an
 * owner-drawn item is measured and drawn. The assembly attribute turns off parallel test runs,
 * because tests share registry values, the current directory and the agent process.
 */
using System.Collections.Generic;
using System.Drawing;
using ContextMenuExtensionWithIcons;
using Dalvovio4;
using LogicNP.EZShellExtensions;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShellExtensions.Tests
{
  public class ContextMenuTests
  {
    /// <summary>
    /// The full HKCU path that Registry.SetValue needs; the agent tests reuse it.
    /// </summary>
    public const string AgentKey = @"HKEY_CURRENT_USER\Software\TaldaDor Ltd\Dalvovio Secure Sync";

    public static List<ShellMenuItem> MenuFor(params string[] _aszFiles)
    {
      BS4ContextMenu oMenu = new BS4ContextMenu();
      // The menu must accept the selection before its items are read.
      Assert.True(oMenu.Initialize(_aszFiles));
      return oMenu.GetMenuItems();
    }

    /// <summary>
    /// "1", "ON" and "Enable" turn encryption on; "yes" and an empty value leave it off.
    /// </summary>
    [Theory]
    [InlineData("1", true)]
    [InlineData("ON", true)]
    [InlineData("Enable", true)]
    [InlineData("yes", false)]
    [InlineData("", false)]
    public void PlainFilesGetEncryptOnlyWhenTheSwitchIsOn(string _szEncrypt, bool _bOffered)
    {
      Registry.SetValue(AgentKey, "encrypt", _szEncrypt);
      try
      {
        List<ShellMenuItem> aoItems = MenuFor("/data/report.pdf", "/data/notes.txt");
        if (!_bOffered)
        {
          // With the switch off, plain files get no menu items at all.
          Assert.Empty(aoItems);
          return;
        }
        ShellMenuItem oItem = Assert.Single(aoItems);
        Assert.Equal("Encrypt with TaldaDor...", oItem.Caption);
        Assert.Equal("encryptbb", oItem.Verb);
        Assert.Equal(BS4ProcessComm.eCommandType.ctEncryptRegFile, oItem.Tag);
        Assert.True(oItem.OwnerDraw);
      }
      finally
      {
        Registry.CurrentUser.OpenSubKey(@"Software\TaldaDor Ltd\Dalvovio Secure Sync", true).DeleteValue("encrypt", false);
      }
    }

    [Fact]
    public void ProtectedFilesGetOpenAndDecryptAndAMixedSelectionNothing()
    {
      // .BBPK in capitals still counts as protected, and the items come in the order Open, then
      // Decrypt, each tagged with its command type.
      List<ShellMenuItem> aoItems = MenuFor("/data/a.bbx", "/data/b.BBPK", "/data/c.bbe");
      Assert.Equal(new[] { "openbb", "decryptbb" }, aoItems.ConvertAll(oItem => oItem.Verb));
      Assert.Equal(new[] { "Open with TaldaDor...", "Decrypt with TaldaDor..." }, aoItems.ConvertAll(oItem => oItem.Caption));
      Assert.Equal(new object[] { BS4ProcessComm.eCommandType.ctOpenFiles, BS4ProcessComm.eCommandType.ctDecryptFiles }, aoItems.ConvertAll(oItem => oItem.Tag));

      // A mixed selection of protected and plain files gets an empty menu.
      Assert.Empty(MenuFor("/data/a.bbx", "/data/report.pdf"));
    }

    [Fact]
    public void AnItemIsMeasuredAndDrawnWithItsIconAndCaption()
    {
      BS4ContextMenu oMenu = new BS4ContextMenu();
      oMenu.Initialize(new[] { "/data/a.bbx" });
      // Index 1 is Decrypt, following the Open-then-Decrypt order.
      ShellMenuItem oDecrypt = oMenu.GetMenuItems()[1];

      using (Bitmap oBitmap = new Bitmap(300, 40))
      using (Graphics oGraphics = Graphics.FromImage(oBitmap))
      {
        Size oSize = oMenu.MeasureItem(oGraphics, oDecrypt);
        Assert.Equal(System.Windows.Forms.SystemInformation.MenuHeight, oSize.Height);
        // The width must leave an 18 px icon column plus at least 60 px for the caption.
        Assert.InRange(oSize.Width, 18 + 60, 300);

        oMenu.DrawItem(oGraphics, oDecrypt, new Rectangle(new Point(0, 0), oSize));
        // Pixel (9, 10) lies inside the icon column and must be the icon's green.
        Assert.Equal(Color.FromArgb(0, 160, 0).ToArgb(), oBitmap.GetPixel(9, 10).ToArgb());
        // The top-right pixel is taken as the background; any pixel right of the icon column that
        // differs from it means the caption was drawn.
        Color oBackground = oBitmap.GetPixel(oSize.Width - 1, 0);
        bool bCaptionDrawn = false;
        for (int x = 18; x < oSize.Width; ++x)
          for (int y = 0; y < oSize.Height; ++y)
            bCaptionDrawn |= oBitmap.GetPixel(x, y) != oBackground;
        Assert.True(bCaptionDrawn);
      }
    }
  }
}
