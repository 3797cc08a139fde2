/*
 * Resolves named file and folder locations for the application and builds package icon images. A
 * static table maps keys to paths under the per-user application data folder or the program files
 * folder, and GetPath checks a per-user registry override first, then that table, then falls back
 * to the program folder combined with the caller's default. Icon lookup prefers a user .png over a
 * builtin .gif with the same lowercased base name, and AddIconFile renders a source picture into a
 * framed 64x64 .png in the user icon folder, returning only its file name.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections.Specialized;
using Microsoft.Win32;

namespace Util
{
	public class PathTool
	{
		/// <summary>
		/// Filled once by the static constructor and only read afterwards; the "dflt" entry is the
		/// base folder for keys that are not in the table.
		/// </summary>
		private static ListDictionary paths = new ListDictionary();

		static PathTool()
		{
			string productFolder = System.IO.Path.Combine("LanneNo", "MiveLin");
			string appDataPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productFolder);
			string programPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), productFolder);

			paths.Add("dflt", programPath);

			paths.Add("emailServer.tmpimagedir",    System.IO.Path.Combine(appDataPath, "tmpimages"));
			paths.Add("mivelin.databasefile",      System.IO.Path.Combine(appDataPath, "mivelin.db"));
			paths.Add("config.dat",                 System.IO.Path.Combine(appDataPath, "config.dat"));
			paths.Add("package.images.user",        System.IO.Path.Combine(appDataPath, "packageimages"));

			// builtin paths

			paths.Add("old.mivelin.databasefile",  System.IO.Path.Combine(programPath, "mivelin.db"));

			paths.Add("images",                     System.IO.Path.Combine(programPath, "images"));
			paths.Add("package.images.builtin",     System.IO.Path.Combine(programPath, "packageimages"));

			paths.Add("emailServer.xslfile",        System.IO.Path.Combine(programPath, "templates", "package.xsl"));
			paths.Add("helpfile",                   System.IO.Path.Combine(programPath, "help_mark.chm"));
			paths.Add("mivelin.executable",        System.IO.Path.Combine(programPath, "MiveLin.exe"));
			paths.Add("mivelin.schemafile",        System.IO.Path.Combine(programPath, "clientSchema.sql"));
		}

		/// <summary>
		/// Reads one value from the current user's product key; a missing key and a missing value
		/// both yield dflt.
		/// </summary>
		private static string GetRegString(string keyname, string dflt)
		{
			string retval = null;

			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\LanneNo\\MiveLin");
			if(key != null)
			{
				retval = (string)key.GetValue(keyname);
				key.Close();
			}

			if(retval == null) return dflt;
			return retval;
		}

		private static void SetRegString(string keyname, string val)
		{
			// Opens the key writable but does not create it, so setting an override throws until
			// the key exists.
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\LanneNo\\MiveLin", true);
			if(key == null) throw new Exception("Unexpected registry key: Software\\LanneNo\\MiveLin");
			key.SetValue(keyname, val);
			key.Close();
		}

		private static void ClearRegString(string keyname)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\LanneNo\\MiveLin", true);
			if(key == null) return;
			// Passing false makes deleting an absent value a no-op instead of an error.
			key.DeleteValue(keyname, false);
			key.Close();
		}

		/// <summary>
		/// Example: GetPath("foo", "bar") with no registry value and no "foo" entry returns the
		/// program folder plus "bar", while a known key such as "helpfile" returns its table path
		/// and ignores dflt.
		/// </summary>
		public static string GetPath(string relativePathKey, string dflt)
		{
			string overridePath = GetRegString(relativePathKey, null);
			if(overridePath != null) return overridePath;

			if(paths.Contains(relativePathKey)) return (string)paths[relativePathKey];

			return System.IO.Path.Combine((string)paths["dflt"], dflt);
		}

		public static void SetPathOverride(string relativePathKey, string val)
		{
			// "C:\x" passes this check, "x\y" throws, so stored overrides are never resolved
			// against a working directory.
			if(!System.IO.Path.IsPathRooted(val))
			{
				throw new System.Exception("SetPath requires a full path");
			}

			SetRegString(relativePathKey, val);
		}

		public static void ClearPathOverride(string relativePathKey)
		{
			ClearRegString(relativePathKey);
		}

		/// <summary>
		/// URLs come only from the registry or dflt; the path table is not consulted.
		/// </summary>
		public static string GetURL(string urlKey, string dflt)
		{
			return GetRegString(urlKey, dflt);
		}

		private static string FullPathToIconName(string fullPath)
		{
			// Example: "C:\a\Star.GIF" and "star.png" both become "star", so full paths and bare
			// names map to the same icon.
			return System.IO.Path.GetFileNameWithoutExtension(fullPath).ToLower();
		}

		public static string GetIconFullPath(string iconName)
		{
			iconName = FullPathToIconName(iconName);

			// The user folder is checked first, so a user .png shadows a builtin .gif with the
			// same name.
			string fullPath = System.IO.Path.Combine(PathTool.GetPath("package.images.user",    "packageimages"), iconName+".png");
			if(File.Exists(fullPath)) return fullPath;

			fullPath = System.IO.Path.Combine(PathTool.GetPath("package.images.builtin", "packageimages"), iconName+".gif");
			if(File.Exists(fullPath)) return fullPath;

			return null;
		}

		public static Image GetIconImage(string iconName)
		{
			string path = GetIconFullPath(iconName);
			if(path == null) return null;
			return new Bitmap(path);
		}

		public static string AddIconFile(string sourcePath)
		{
			string iconName = FullPathToIconName(sourcePath);

			// if this is already a builtin, don't add it
			string currentPath = GetIconFullPath(iconName);
			// A source whose name matches a builtin icon is not copied; only the builtin file name
			// is returned.
			if(currentPath != null && currentPath.StartsWith(PathTool.GetPath("package.images.builtin", "packageimages")))
			{
				return System.IO.Path.GetFileName(currentPath);	// aready a builtin
			}

			// timestamp
			iconName = System.DateTime.Now.ToString("yyyyMMdd't'HHmmssfff");
			currentPath = System.IO.Path.Combine(PathTool.GetPath("package.images.user",    "packageimages"), iconName+".png");

			Image box = null, i = null;
			Graphics g = null;
			Bitmap frame = null;
			try
			{
				int frameSize = 4;

				box = new Bitmap(64, 64, PixelFormat.Format32bppArgb);
				i = new Bitmap(sourcePath);

				// make it square
				int destWH = 0;
				int xStart = 0;
				int yStart = 0;

				// Crops the centered square. Example: a 100x60 source gives destWH 60, xStart 20,
				// yStart 0.
				if(i.Width < i.Height)
				{
					destWH = i.Width;
					xStart = 0;
					yStart = (i.Height-i.Width)/2;
				}
				else
				{
					destWH = i.Height;
					xStart = (i.Width-i.Height)/2;
					yStart = 0;
				}

				g = Graphics.FromImage(box);
				g.CompositingQuality = CompositingQuality.HighQuality;
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;

				g.FillRectangle(System.Drawing.Brushes.White, 0, 0, box.Width, box.Height);

				Rectangle src = new Rectangle(xStart, yStart, destWH, destWH);
				// With frameSize 4 and a 64x64 box this is a 58x58 area at (3,3), leaving a
				// 3-pixel border for the frame.
				Rectangle dst = new Rectangle(frameSize-1, frameSize-1, box.Width - 2*frameSize + 2, box.Height - 2*frameSize + 2);

				g.DrawImage(i, dst, src, GraphicsUnit.Pixel);

				string frameFile = System.IO.Path.Combine(PathTool.GetPath("images", "images"), "emptyframe.gif");
				frame = new Bitmap(frameFile);
				// Black frame pixels become transparent so the drawn picture shows through the
				// frame's opening.
				frame.MakeTransparent(Color.Black);

				g.DrawImage(frame, 0, 0, frame.Width, frame.Height);

				box.Save(currentPath, ImageFormat.Png);

				System.Threading.Thread.Sleep(500);	// need delay so everyone knows this new file exists
			}
			catch(Exception ex)
			{
				// Any failure, such as a missing source or frame file, gives null instead of an
				// exception.
				return null;
			}
			finally
			{
				// Releases the source and frame files and the drawing handles, also on failure.
				if(g != null) g.Dispose();
				if(frame != null) frame.Dispose();
				if(i != null) i.Dispose();
				if(box != null) box.Dispose();
			}

			return System.IO.Path.GetFileName(currentPath);
		}
	}
}
