using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Solvelin.Ace.Util
{
	/// <summary>
	/// Loads the program's images. A name "A.B.file.png;Assembly" is an embedded resource (looked
	/// for in the named assembly when loaded, then in the program's assemblies); a plain name
	/// ("file.png", "Dir/file.png") is a file of the skin's image directories under ImagesFolder.
	/// Either form falls back to the other: a resource's file name is looked for in the image
	/// directories, and a plain name in the resources ending with it.
	/// </summary>
	public static class ImageLoader
	{
		static readonly Dictionary<string, Image> s_Cache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
		static readonly HashSet<string> s_Missing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		static readonly object s_Lock = new object();
		static string s_ImagesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images");

		/// <summary>
		/// The folder holding the image directories.
		/// </summary>
		public static string ImagesFolder
		{
			get { return s_ImagesFolder; }
			set { s_ImagesFolder = value; ClearCache(); }
		}

		/// <summary>
		/// The image directory of the default skin, searched last.
		/// </summary>
		public static string DefaultDirectory { get; set; }

		/// <summary>
		/// The image directory of the current skin, searched first.
		/// </summary>
		public static string ImageDirectory { get; set; }

		public static string AltImageDirectory { get; set; }

		public static string Alt2ImageDirectory { get; set; }

		/// <summary>
		/// The image, or a blank 16x16 image when it cannot be found.
		/// </summary>
		public static Image Load(string name)
		{
			return Load(name, false);
		}

		/// <summary>
		/// The image, or a blank 16x16 image when it cannot be found. With copy the caller gets an
		/// image of its own that it may change or dispose; otherwise the cached one.
		/// </summary>
		public static Image Load(string name, bool copy)
		{
			return LoadOrNull(name, copy) ?? new Bitmap(16, 16);
		}

		/// <summary>
		/// The image, or null when it cannot be found.
		/// </summary>
		public static Image LoadOrNull(string name, bool copy)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			Image image;
			lock (s_Lock)
			{
				if (!s_Cache.TryGetValue(name, out image))
				{
					if (s_Missing.Contains(name))
						return null;
					image = Find(name);
					if (image == null)
					{
						s_Missing.Add(name);
						return null;
					}
					s_Cache[name] = image;
				}
				return copy ? new Bitmap(image) : image;
			}
		}

		/// <summary>
		/// A copy of the image, mirrored left to right when rotate is set (for right-to-left layouts
		/// that mirror their images back).
		/// </summary>
		public static Image LoadAndRotate(string name, bool rotate)
		{
			Image image = Load(name, true);
			if (rotate)
				image.RotateFlip(RotateFlipType.RotateNoneFlipX);
			return image;
		}

		/// <summary>
		/// Forgets the loaded images, e.g. after the skin's image directories changed.
		/// </summary>
		public static void ClearCache()
		{
			lock (s_Lock)
			{
				s_Cache.Clear();
				s_Missing.Clear();
			}
		}

		static Image Find(string name)
		{
			string[] parts = name.Split(';');
			string resource = parts[0].Trim();
			string assemblyName = parts.Length > 1 ? parts[1].Trim() : null;
			if (resource.Length == 0)
				return null;

			if (parts.Length > 1)
			{
				// An embedded resource: exact name first, then its file name ("x.png") on disk.
				Image image = FromResource(resource, assemblyName, false);
				if (image != null)
					return image;
				string fileName = GetResourceFileName(resource);
				return FromFile(fileName) ?? FromResource(fileName, assemblyName, true);
			}
			return FromFile(resource) ?? FromResource(resource.Replace('\\', '.').Replace('/', '.'), null, true);
		}

		/// <summary>
		/// "A.B.file.png" gives "file.png".
		/// </summary>
		static string GetResourceFileName(string resource)
		{
			int ext = resource.LastIndexOf('.');
			if (ext <= 0)
				return resource;
			int start = resource.LastIndexOf('.', ext - 1);
			return resource.Substring(start + 1);
		}

		static Image FromFile(string fileName)
		{
			if (Path.IsPathRooted(fileName))
				return File.Exists(fileName) ? ReadFile(fileName) : null;

			List<string> folders = new List<string>();
			foreach (string dir in new string[] { ImageDirectory, AltImageDirectory, Alt2ImageDirectory, DefaultDirectory })
			{
				if (!string.IsNullOrEmpty(dir))
					folders.Add(Path.Combine(ImagesFolder, dir));
			}
			folders.Add(ImagesFolder);
			folders.Add(AppDomain.CurrentDomain.BaseDirectory);

			foreach (string folder in folders)
			{
				string path = Path.Combine(folder, fileName);
				if (File.Exists(path))
					return ReadFile(path);
			}
			return null;
		}

		static Image ReadFile(string path)
		{
			try
			{
				// Read through memory so that the file is not kept locked by the image.
				using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
				using (Image image = Image.FromStream(ms))
				{
					return new Bitmap(image);
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		static List<Assembly> GetAssemblies(string assemblyName)
		{
			List<Assembly> list = new List<Assembly>();
			Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
			if (!string.IsNullOrEmpty(assemblyName))
			{
				foreach (Assembly asm in loaded)
				{
					if (string.Equals(asm.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
						list.Add(asm);
				}
			}
			foreach (Assembly asm in new Assembly[] { Assembly.GetEntryAssembly(), typeof(ImageLoader).Assembly })
			{
				if (asm != null && !list.Contains(asm))
					list.Add(asm);
			}
			return list;
		}

		/// <summary>
		/// The embedded resource named resource; with endsWith, the first one whose name ends with
		/// "." + resource.
		/// </summary>
		static Image FromResource(string resource, string assemblyName, bool endsWith)
		{
			foreach (Assembly asm in GetAssemblies(assemblyName))
			{
				if (asm.IsDynamic)
					continue;
				foreach (string res in asm.GetManifestResourceNames())
				{
					bool match = endsWith
						? res.EndsWith("." + resource, StringComparison.OrdinalIgnoreCase) || string.Equals(res, resource, StringComparison.OrdinalIgnoreCase)
						: string.Equals(res, resource, StringComparison.OrdinalIgnoreCase);
					if (!match)
						continue;
					try
					{
						using (Stream stream = asm.GetManifestResourceStream(res))
						using (Image image = Image.FromStream(stream))
						{
							return new Bitmap(image);
						}
					}
					catch (Exception)
					{
						return null;
					}
				}
			}
			return null;
		}
	}
}
