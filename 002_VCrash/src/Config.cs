/*
 * Keeps the application's settings in one global Config instance that XmlSerializer reads from and
 * writes to config.xml in the executable's folder. Each constructor call makes the new object the
 * global one, so the object built during Load takes over from the one made at startup. The
 * language and theme properties read and write other components rather than fields on this object.
 * Path helpers resolve names against the executable folder and search folder trees. Failures are
 * written to standard error and not rethrown.
 */
using System;

using System.IO;
using System.Xml;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime;
using System.Runtime.InteropServices;

using V.Forms;

namespace VCrash
{
	[XmlRoot("Config")]
	public class Config
	{
		public event EventHandler ChangePath = null;

		public void OnChangePath ()
		{
			if (ChangePath != null) {
				ChangePath (this, EventArgs.Empty);
			}
		}

		protected string m_mySolutionsPath = string.Empty;
		protected string m_helpPath = Path.Combine (Path.GetDirectoryName (Application.ExecutablePath), "Help");
		protected string m_shapesPath = Path.Combine (Path.GetDirectoryName (Application.ExecutablePath), "Shapes");
		protected string m_rootPath = Path.GetDirectoryName (Application.ExecutablePath);
		protected string m_rendererName = string.Empty;

		protected static Config m_configGlobal = null;

		static Config()
		{
			// Makes sure configGlobal is set before its first use; the instance-constructor stores
			// itself, so the result needs no assignment here.
			new Config ();
		}

		public Config()
		{
			// Handlers added to ChangePath on an earlier instance stay with that instance when a
			// new one takes over.
			Config.m_configGlobal = this;
		}

		[XmlIgnore]
		[Browsable (false)]
		public static Config configGlobal
		{
			get { return m_configGlobal; }
		}

		[Browsable (false)]
		[XmlElement("Language")]
		public string language
		{
			get { return Language.languageGlobal.path; }
			set { Language.languageGlobal.path = value; }
		}

		[Browsable (false)]
		[XmlElement("Renderer")]
		public string renderer
		{
			// Each read asks the native renderer for its name and caches it, replacing any value
			// the setter or deserialization put there; rendererName returns that cached value.
			get { return (m_rendererName = Marshal.PtrToStringAuto (VCoreAPI.wnd_GetRendererName ())); }
			set { m_rendererName = value; }
		}

		[Browsable (false)]
		[XmlIgnore]
		public string rendererName
		{
			get { return m_rendererName; }
		}

		[XmlElement("Theme")]
		[Browsable (false)]
		public string theme
		{
			// If the theme lookup throws, the getter returns an empty string.
			get { try { return VToolStripRenderer.toolStripRenderer.theme; } catch (Exception e) { Console.Error.WriteLine (e); } return string.Empty; }
			set { try { VToolStripRenderer.SetTheme (value); } catch (Exception e) { Console.Error.WriteLine (e); } }
		}

		[XmlIgnore]
		[Browsable (false)]
		public string mySolutionsPath
		{
			get
			{
				try
				{
					// A null or blank path is returned as is; otherwise the folder is created when
					// the path is read.
					if (m_mySolutionsPath != null && m_mySolutionsPath.Trim ().Length > 0 && !Directory.Exists (m_mySolutionsPath))
					{
						Directory.CreateDirectory (m_mySolutionsPath);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine (e);
				}

				return m_mySolutionsPath;
			}
			set
			{
				// Returning early here means ChangePath fires only when the value really changes.
				if (m_mySolutionsPath == value)
				{
					return;
				}

				m_mySolutionsPath = value;

				OnChangePath ();
			}
		}

		[Browsable (false)]
		[XmlIgnore]
		public string helpPath
		{
			get
			{
				try
				{
					if (!Directory.Exists (m_helpPath))
					{
						Directory.CreateDirectory (m_helpPath);
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine (e);
				}

				return m_helpPath;
			}
		}

		[XmlIgnore]
		[Browsable (false)]
		public string shapesPath
		{
			get { return m_shapesPath; }
		}

		[XmlIgnore]
		[Browsable (false)]
		public string rootPath
		{
			get { return m_rootPath; }
		}

		public string BuildPath (string path, bool extract)
		{
			try
			{
				if (path != null)
				{
					// With extract, the whole path is lowercased and the lowercased root plus
					// separator is removed, so "C:\App\Help\A.htm" under root "C:\App" gives
					// "help\a.htm". Without it, an existing path is kept; otherwise backslashes
					// become the platform separator and the path is joined to the root.
					return (extract) ? path.ToLower ().Replace (rootPath.ToLower () + Path.DirectorySeparatorChar, "") : (File.Exists (path)) ? path : Path.Combine (rootPath, path.Replace ('\\', Path.DirectorySeparatorChar));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine (e);
			}

			return path;
		}

		private string FindPathRecursive (string file, string path)
		{
			string _path;

			try
			{
				if (file != null && file.Length > 0 && path != null && path.Length > 0)
				{
					foreach (string _file in Directory.GetFiles (path))
					{
						// Only the candidate name is lowercased, so the file argument must already
						// be lowercase. Files are checked before subfolders, and the match is
						// returned lowercased.
						if (Path.GetFileName (_file).ToLower () == file)
						{
							return _file.ToLower ();
						}
					}

					foreach (string _dir in Directory.GetDirectories (path))
					{
						if ((_path = FindPathRecursive (file, _dir)) != null)
						{
							return _path;
						}
					}
				}
			}
			catch (Exception e)
			{
				// A failure in one subfolder only ends that call, and the parent goes on to its
				// next folder.
				Console.Error.WriteLine (e);
			}

			return null;
		}

		public string FindPath (string path, string defaultPath, params string [] searchIn)
		{
			string _path;

			try
			{
				if (path != null && path.Length > 0)
				{
					if (File.Exists (path))
					{
						return path;
					}

					if (searchIn != null)
					{
						foreach (string _searchIn in searchIn)
						{
							// The search uses only the file name and tries the roots in the given
							// order. An empty path or no match gives defaultPath.
							if ((_path = FindPathRecursive (Path.GetFileName (path).ToLower (), _searchIn)) != null)
							{
								return _path;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine (e);
			}

			return defaultPath;
		}

		public static void Load ()
		{
			try
			{
				string _path = configGlobal.BuildPath ("config.xml", false);

				if (File.Exists (_path))
				{
					XmlSerializer _serializer = new XmlSerializer (typeof (Config));
					TextReader _reader = new StreamReader (_path, Encoding.UTF8);

					try
					{
						// The returned object is not kept; its constructor has already made it
						// configGlobal, and its setters pass values on to the language and theme.
						_serializer.Deserialize (_reader);
					}
					finally
					{
						_reader.Close ();
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine (e);
			}
		}

		public static void Save ()
		{
			try
			{
				XmlSerializer _serializer = new XmlSerializer (typeof (Config));
				// Passing false makes the writer replace any existing file.
				TextWriter _writer = new StreamWriter (configGlobal.BuildPath ("config.xml", false), false, Encoding.UTF8);

				try
				{
					_serializer.Serialize (_writer, configGlobal);
					_writer.Flush ();
				}
				finally
				{
					_writer.Close ();
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine (e);
			}
		}
	}
}
