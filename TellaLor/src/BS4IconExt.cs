using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection;
using LogicNP.EZShellExtensions;
using System.IO;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Threading;

namespace TellaLor
{
	/// <summary>
	/// This is the COM-visible class that implements IIconExtension interface
	/// </summary>
	[ComVisible(true)]

	[TargetExtension(
		".bbpk",
		true
	)]
	[TargetExtension(
		".bbe",
		true
	)]
	[Guid("84D773F0-4594-4926-9743-33E558E4ABB7")]

	[TargetExtension(
		".bbx",
		true
	)]

	public class BS4IconExt : IconExtension
	{
        /// <summary> Contains information about a file object. </summary>
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public IntPtr iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        public const uint SHGFI_ICON = 0x000000100;     // get icon
        public const uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        public const uint SHGFI_SMALLICON = 0x000000001;     // get small icon
		private const Int32 SHIL_JUMBO = 0x4;
		private const Int32 SHIL_EXTRALARGE = 0x2;
        private const uint SHGFI_SYSICONINDEX = 0x00004000;     // get system icon index
        private const uint SHGFI_USEFILEATTRIBUTES = 0x00000010;     // get other attributes
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);
		[DllImport("user32.dll", SetLastError=true)]
		private static extern int DestroyIcon(IntPtr hIcon);



		/// <summary>
		/// One cache entry: an extension and its small and large icons with the badge already
		/// drawn.
		/// </summary>
		private class DefaultFileIcon
		{
			public string	m_szExt;
			public Bitmap	m_oSmallImg;
			public Bitmap	m_oLargeImg;

			public DefaultFileIcon()
			{
				m_szExt = "";
				m_oSmallImg = null;
				m_oLargeImg = null;
			} // public DefaultFileIcon()
		}
		private static List<DefaultFileIcon> m_aDefaultFileIcon = new List<DefaultFileIcon>();
		private static List<DefaultFileIcon> m_aDefaultFileIconPK = new List<DefaultFileIcon>();

		private static object m_oIconSyncRoot;

		private static IconEx.SysImageList m_sysImageListExtraLarge = null;
		private static IconEx.SysImageList m_sysImageListExtraLargePK = null;
		private static Bitmap m_oDefaultIcon = null;
		private static Bitmap m_oDefaultIconPK = null;
		private static Bitmap m_oDefaultIconSmall = null;
		private static Bitmap m_oDefaultIconPKSmall = null;


        public BS4IconExt() : base()
        {
        }



		/// <summary>
		/// This routine will be called during initialization.
		/// We will use this chance to do any custom initialization.
		/// </summary>
		/// <returns>
		/// True if initialization is successful
		/// False if initialization fails.
		/// </returns>
		protected override bool OnInitialize()
		{
			// The sync object is shared by all instances and created on first use, atomically, so
			// that instances initialised at once on several threads all get the same one;
			// OnGetIcons and GetFileDefaultIcon lock on it and expect it to be set here.
			if(m_oIconSyncRoot == null)
			{
				Interlocked.CompareExchange(ref m_oIconSyncRoot, new object(), null);
			}

			IconExtractMode = IconExtractMode.AsyncFast;

			try
			{
				// Image-list creation errors are swallowed: initialization still reports success,
				// and the large-icon path later falls back to SHGetFileInfo.
				lock(m_oIconSyncRoot)
				{
					if(m_sysImageListExtraLarge == null)
						m_sysImageListExtraLarge = new IconEx.SysImageList(IconEx.SysImageListSize.extraLargeIcons);

					if(m_sysImageListExtraLargePK == null)
						m_sysImageListExtraLargePK = new IconEx.SysImageList(IconEx.SysImageListSize.extraLargeIcons);
				}
			}
			catch
			{
			}

            return true; // Initialization succeeded. Return true.
		}




		/// <summary>
		/// This routine will be called when the icons are requested.
		/// We will set the Icon triplets and return true (if succeeded) else return false.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		protected override bool OnGetIcons(GetIconsEventArgs e)
		{
			bool bReturn = true;

			string szExt = String.Empty;
			bool bPrivateKey = false;

			try
			{
				bPrivateKey = TargetFile.EndsWith(".bbpk", StringComparison.OrdinalIgnoreCase);
				// For "report.pdf.bbe" this takes the extension of "report.pdf", giving ".pdf":
				// the protected file shows the icon of its inner type. A name with one extension
				// yields an empty string, which skips the lookup and falls back to the built-in
				// icons.
				szExt = Path.GetExtension(Path.GetFileNameWithoutExtension(TargetFile));
				if(szExt.Length > 0)
					szExt = szExt.ToLower();
			}
			catch
			{
				szExt = String.Empty;
			}



			try
			{
				lock(m_oIconSyncRoot)
				{
					Bitmap oSmallIcon = null;
					Bitmap oLargeIcon = null;

					if((szExt != null) && (szExt.Length > 0))
						GetFileDefaultIcon(szExt, bPrivateKey, out oSmallIcon, out oLargeIcon);

					// True here means a built-in icon is needed: either bitmap is missing, so both
					// are replaced together and a mixed pair is never shown.
					bReturn = ((oSmallIcon == null) || (oLargeIcon == null));
					if(bReturn == true)
					{
						if(m_oDefaultIcon == null)
						{
							Stream oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.Ico_64.png");
							m_oDefaultIcon = new Bitmap(oStream);
							oStream.Close();
						}

						if(m_oDefaultIconPK == null)
						{
							Stream oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.Ico_64_PKey.png");
							m_oDefaultIconPK = new Bitmap(oStream);
							oStream.Close();
						}

						if(m_oDefaultIconSmall == null)
						{
							Stream oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.Ico_16.png");
							m_oDefaultIconSmall = new Bitmap(oStream);
							oStream.Close();
						}

						if(m_oDefaultIconPKSmall == null)
						{
							Stream oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.Ico_16_PKey.png");
							m_oDefaultIconPKSmall = new Bitmap(oStream);
							oStream.Close();
						}

						// Only ".bbpk" reaches the final branch, so it alone gets the private-key
						// badge; ".bbx" and ".bbe" share the plain icons.
						if (TargetFile.EndsWith(".bbx", StringComparison.OrdinalIgnoreCase) == true)
						{
							// A copy is taken for each request so the cached bitmap itself is
							// never handed to GetHicon.
							oSmallIcon = new Bitmap(m_oDefaultIconSmall);
							oLargeIcon = new Bitmap(m_oDefaultIcon );
						}
						else if (TargetFile.EndsWith(".bbe", StringComparison.OrdinalIgnoreCase) == true)
						{
							oSmallIcon = new Bitmap(m_oDefaultIconSmall);
							oLargeIcon = new Bitmap(m_oDefaultIcon );
						}
						else
						{
							oSmallIcon = new Bitmap(m_oDefaultIconPKSmall);
							oLargeIcon = new Bitmap(m_oDefaultIconPK );
						}
					}

					// The bitmaps are this request's own copies: freed once the handles are made.
					e.HSmallIcon = oSmallIcon.GetHicon();
					e.HLargeIcon = oLargeIcon.GetHicon();
					oSmallIcon.Dispose();
					oLargeIcon.Dispose();
				}
			}
			catch(Exception)
			{
				//Something wrong happen while extracting the icon.
				//We will just return the default icon for the file type.
				return(base.OnGetIcons(e));
			}

			return true; // Icon retrieval succeeded. Return true.
		}



		[ComRegisterFunction]
		public static void Register(Type t)
		{
			// Register the Extension
			IconExtension.RegisterExtension(typeof(BS4IconExt));
		}

		[ComUnregisterFunction]
		public static void UnRegister(Type t)
		{
			// Unregister the Extension
			IconExtension.UnRegisterExtension(typeof(BS4IconExt));
		}

		private void GetFileDefaultIcon(string _szExt, bool _bPrivateKey, out Bitmap _oSmallIcon, out Bitmap _oLargeIcon)
		{
			_oSmallIcon = null;
			_oLargeIcon = null;

			if(_bPrivateKey == true)
			{
				lock(m_oIconSyncRoot)
				{
					// Extensions are matched ignoring case; a hit returns copies so callers can
					// convert or alter them without touching the cache.
					for(int i=0; i<m_aDefaultFileIconPK.Count; ++i)
					{
						if(string.Compare(m_aDefaultFileIconPK[i].m_szExt, _szExt, true) == 0)
						{
							_oSmallIcon = new Bitmap(m_aDefaultFileIconPK[i].m_oSmallImg);
							_oLargeIcon = new Bitmap(m_aDefaultFileIconPK[i].m_oLargeImg);
							return;
						}
					}
				}
			}
			else
			{
				lock(m_oIconSyncRoot)
				{
					for(int i=0; i<m_aDefaultFileIcon.Count; ++i)
					{
						if(string.Compare(m_aDefaultFileIcon[i].m_szExt, _szExt, true) == 0)
						{
							_oSmallIcon = new Bitmap(m_aDefaultFileIcon[i].m_oSmallImg);
							_oLargeIcon = new Bitmap(m_aDefaultFileIcon[i].m_oLargeImg);
							return;
						}
					}
				}
			}

			bool bIndexed = false;

			//if using GetTempFileName then we need to call DeleteFile to delete the 0 byte temp file created
			string szTempFile = String.Empty;
			try
			{
				// The shell picks an icon by extension, so a real file with the inner extension is
				// created: GetTempFileName makes an empty file, which is renamed to end in that
				// extension and deleted further down.
				szTempFile = Path.GetTempFileName();
				File.Move(szTempFile, szTempFile + _szExt);
				szTempFile += _szExt;
			}
			catch
			{
				// Without a temp file no shell lookup is possible; both outputs stay null so the
				// caller uses the built-in icons.
				_oSmallIcon = null;
				_oLargeIcon = null;
				return;
			}


			try
			{
				SHFILEINFO fileinfo = new SHFILEINFO();
				SHGetFileInfo(szTempFile, FILE_ATTRIBUTE_NORMAL, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
				_oSmallIcon = System.Drawing.Icon.FromHandle(fileinfo.hIcon).ToBitmap();
				DestroyIcon(fileinfo.hIcon);

				if(_oSmallIcon != null)
				{
					Stream oStream;

					if(_bPrivateKey == true)
						oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.BBAgent_OverlayPK_16.png");
					else
						oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.BBAgent_Overlay_16.png");

					Bitmap oOverlayIcon = new Bitmap(oStream);
					// Black in the badge image is treated as transparent, so only its coloured
					// part covers the file-type icon.
					oOverlayIcon.MakeTransparent(Color.Black);
					oStream.Close();
					//Draw the overlay
					Graphics flagOverlay = Graphics.FromImage(_oSmallIcon);
					// The badge is placed in the bottom-right corner, e.g. a 16x16 badge on a
					// 32x32 icon is drawn at (16,16).
					flagOverlay.DrawImage(oOverlayIcon, new Point(_oSmallIcon.Width - oOverlayIcon.Width, _oSmallIcon.Height - oOverlayIcon.Height));
					flagOverlay.Dispose();
				}
			}
			catch
			{
				_oSmallIcon = null;
			}


			try
			{
				// The large icon comes from the extra-large system image list, with a separate
				// list for private keys, so each badge is drawn on its own copy.
				lock(m_oIconSyncRoot)
				{
					if(_bPrivateKey == true)
						_oLargeIcon = m_sysImageListExtraLargePK.Icon(m_sysImageListExtraLargePK.IconIndex(szTempFile, true)).ToBitmap();
					else
						_oLargeIcon = m_sysImageListExtraLarge.Icon(m_sysImageListExtraLarge.IconIndex(szTempFile, true)).ToBitmap();

					//indexed
					bIndexed = true;
				}
			}
			catch
			{
				_oLargeIcon = null;
			}

			try
			{
				// When the image list could not be used, the standard large shell icon is taken
				// instead.
				if(_oLargeIcon == null)
				{
					SHFILEINFO fileinfo = new SHFILEINFO();
					SHGetFileInfo(szTempFile, FILE_ATTRIBUTE_NORMAL, ref fileinfo, (uint)Marshal.SizeOf(fileinfo), SHGFI_ICON | SHGFI_LARGEICON | SHGFI_USEFILEATTRIBUTES);
					_oLargeIcon = System.Drawing.Icon.FromHandle(fileinfo.hIcon).ToBitmap();
					DestroyIcon(fileinfo.hIcon);

					bIndexed = false;
				}

				if(_oLargeIcon != null)
				{
					Stream oStream;

					if(_bPrivateKey == true)
						oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.BBAgent_OverlayPK_32.png");
					else
						oStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TellaLor.BBAgent_Overlay_32.png");

					Bitmap oOverlayIcon = new Bitmap(oStream);
					oOverlayIcon.MakeTransparent(Color.Black);
					oStream.Close();
					//Draw the overlay
					Graphics flagOverlay = Graphics.FromImage(_oLargeIcon);
					flagOverlay.DrawImage(oOverlayIcon, new Point(_oLargeIcon.Width - oOverlayIcon.Width, _oLargeIcon.Height - oOverlayIcon.Height));
					flagOverlay.Dispose();
				}
			}
			catch
			{
				_oLargeIcon = null;
			}

			try
			{
				File.Delete(szTempFile);
			}
			catch
			{
			}

			if((_oSmallIcon != null) && (_oLargeIcon != null))
			{
				// Only a complete, indexed pair is cached, per extension and per badge kind. The
				// list keeps copies of its own and later lookups return copies, so the cached
				// bitmaps stay owned by the list and the caller owns what it gets.
				if(bIndexed == true)
				{
					DefaultFileIcon oDefaultFileIcon = new DefaultFileIcon();
					oDefaultFileIcon.m_szExt = _szExt;
					oDefaultFileIcon.m_oSmallImg = new Bitmap(_oSmallIcon);
					oDefaultFileIcon.m_oLargeImg = new Bitmap(_oLargeIcon);

					lock(m_oIconSyncRoot)
					{
						if(_bPrivateKey == true)
							m_aDefaultFileIconPK.Add(oDefaultFileIcon);
						else
							m_aDefaultFileIcon.Add(oDefaultFileIcon);
					}
				}
			}
		}

	}
}
