/*
 * Keeps one shared current skin, an XML document loaded from the user's Skins folder, and tells
 * the UI when it changes. LoadSkin resolves the file named in application options, falling back to
 * the default, and picks the image set. It points the image loader at that set's folders and
 * re-arms a file watcher plus option and application hooks that each call LoadSkin again. The edit
 * dialogs work on the live XML, snapshot it first as a string and restore from that snapshot when
 * changes are not kept. Static helpers paint and measure text with a DrawStyle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Xml;
using Microsoft.XmlDiffPatch;
using Lanralin;
using Solvelin.Ace.Properties;
using Lanralin.Core;
using System.Web;
using System.Data.Common;
using Solvelin.Ace.DAL;
using Solvelin.Ace.Util;
using System.Windows.Forms;

namespace Solvelin.Ace.UI {
	[AceObjectImage("Solvelin.Ace.UI.Resources.skin.png;Mzi")]
	public class AceSkinManager {

		/// <summary>
		/// Pixel padding added to the text background rectangles painted by the DrawTextWithStyle
		/// overloads that take a StringFormat.
		/// </summary>
		public const int BackgroundOffset = 4;

		/// <summary>
		/// Orders skin file names so that names containing the marker string below sort after every
		/// name without it; within each group string.Compare decides. A null name sorts before any
		/// non-null one, and two nulls are equal.
		/// </summary>
		public class SkinFnameCompare : IComparer<string> {
			#region IComparer<string> Members

			public int Compare(string x, string y) {
				if (x == null && y == null) return 0;
				if (x == null) return -1;
				if (y == null) return 1;
				string OldStr = "ישן";
				bool xIsOldSkin = x.IndexOf(OldStr) >= 0;
				bool yIsOldSkin = y.IndexOf(OldStr) >= 0;
				// Example: x marked and y unmarked makes the flags differ, and xIsOldSkin yields
				// 1, so x goes last; with both unmarked the plain string comparison applies.
				if (xIsOldSkin == yIsOldSkin) return string.Compare(x, y);
				if (xIsOldSkin) return 1;
				return -1;
			}

			#endregion
		}

		/// <summary>
		/// Created on first access of Instance; the private constructor makes every caller share
		/// this one object, its watcher and its hooks.
		/// </summary>
		static AceSkinManager m_Instance;
		public static AceSkinManager Instance {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				if (m_Instance == null)
					m_Instance = new AceSkinManager();

				return m_Instance;
			}
		}

		/// <summary>
		/// Names of the Images elements in the current skin, in document order; LoadSkin clears and
		/// refills it.
		/// </summary>
		List<string> skinImagesList = new List<string>();
		/// <summary>
		/// Watches only the current skin file for last-write changes; LoadSkin retargets it on
		/// every load.
		/// </summary>
		FileSystemWatcher m_Watcher = new FileSystemWatcher();

		/// <summary>
		/// The application hook is attached only when the application object exists, and LoadSkin
		/// returns early without it, so construction before the application leaves no skin loaded.
		/// </summary>
		private AceSkinManager() {
			if (MziGui.Application != null)	{
				MziGui.Application.AceApplicationEvent += new AceApplicationEventHandler(Application_AceApplicationEvent);
			}

			// The default image directory is the default skin name with a trailing .skin removed
			// case-insensitively, so "2020.skin" gives "2020".
			string imgpath = DefaultSkinName;
			imgpath -= (rx)(rx_i)@"\.skin$" / "";
			ImageLoader.DefaultDirectory = imgpath;

			AceFile.Instance.CreateUserFolder(null, "Skins");

			LoadSkin();
		}

		/// <summary>
		/// Returns the file names of all *.skin files in the user Skins folder without the
		/// extension, ordered by SkinFnameCompare.
		/// </summary>
		public List<string> GetAllSkinsNames() {
			List<string> ret = new List<string>();

			List<FileInfo> files = AceFile.Instance.GetUserFiles(null, "Skins", "*.skin");
			string sfname;
			foreach (FileInfo fi in files) {
				sfname = fi.Name - (rx)@"\.skin$" / "";
				ret.Add(sfname);
			}
			ret.Sort(new SkinFnameCompare());
			return ret;
		}

		/// <summary>
		/// Parses each *.skin file into an AceSkin; a file that throws while loading is logged and
		/// left out, so the list can be shorter than the file count.
		/// </summary>
		public List<AceSkin> GetAllSkins() {
			List<AceSkin> ret = new List<AceSkin>();
			List<FileInfo> files = AceFile.Instance.GetUserFiles(null, "Skins", "*.skin");
			foreach (FileInfo fi in files) {
				try {
					AceSkin sk = new AceSkin();
					XmlFileLoader.Load(fi.FullName, sk);
					sk.SkinPath = fi.FullName;
					ret.Add(sk);
				} catch (Exception) {
					Logger.WriteInfo("Failed to load skin from file {0}", fi.FullName);
				}
			}

			return ret;
		}

		#region Delegate events
		public event SkinEventHandler CurrentSkinChanged;

		/// <summary>
		/// Only RefreshSkin events trigger a reload; other event types are ignored.
		/// </summary>
		void Application_AceApplicationEvent(object sender, AceApplicationEventArgs e) {
			if (e.EventType != AceApplicationEventType.RefreshSkin)
				return;
			LoadSkin();
		}

		#endregion

		#region save and load skin
		public string DefaultSkinName {
			get {
				return "2020.skin";
			}
		}

		/// <summary>
		/// Writes the live XML to the Skins folder under the file name held in application options,
		/// then regenerates the skin's CSS with true.
		/// </summary>
		public void SaveSkin() {
			Logger.WriteInfo("Saving skin");

			string fname = AceBase.ApplicationOptions.SkinFileName;

			XmlDocument xd = m_CurrentSkin.XmlDoc;

			AceFile.Instance.TryWriteUserXmlFile(null, xd, "Skins", fname);

			m_CurrentSkin.CreateCssSkin(true);
		}

		/// <summary>
		/// Saves and returns true only when the live skin differs from the saved XML string,
		/// comparing element trees while ignoring comments and whitespace.
		/// </summary>
		private bool SaveIfChanged(string saved) {
			XmlDocument prev = new XmlDocument();
			if (saved != null)
				prev.LoadXml(saved);
			
			XmlDiffOptions opts = XmlDiffOptions.IgnoreComments | XmlDiffOptions.IgnoreWhitespace;
			XmlDiff diff = new XmlDiff(opts);
			diff.Algorithm = XmlDiffAlgorithm.Auto;
			bool Equal = false;
			try {
				Equal = diff.Compare(prev.DocumentElement, CurrentSkin.XmlDoc.DocumentElement, null);
			} catch (Exception ex) {
				Logger.WriteException(ex, "exception comparing skin xml document nodes");
				Equal = false;
			}
			if (!Equal) // update local skin
				SaveSkin();

			return !Equal;
		}

		/// <summary>
		/// Reloads the skin named in options and ends by notifying every change kind. The watcher,
		/// the option event and the application event all lead back here.
		/// </summary>
		public void LoadSkin() {
			if (MziGui.Application == null)
				return;

			Logger.WriteInfo("Loading skin");
			// Removing before adding keeps a single subscription however often LoadSkin runs.
			m_Watcher.Changed -= new FileSystemEventHandler(m_Watcher_Changed);
			m_Watcher.Changed += new FileSystemEventHandler(m_Watcher_Changed);

			string fname = AceBase.ApplicationOptions.SkinFileName;
			string file = AceFile.Instance.GetFile(null, "Skins", fname);
			// The fallback also rewrites the option, so later loads and SaveSkin use the default
			// name.
			if (!AceFile.Instance.FileExists(null, file)) { // explicitly required skin doesn't exist, fall back to default
				Logger.WriteWarning("Skin file {0} not found. using default skin {1}", fname, DefaultSkinName);
				file = AceFile.Instance.GetFile(null, "Skins", DefaultSkinName);
				AceBase.ApplicationOptions.SkinFileName = DefaultSkinName;
			}
			if (!AceFile.Instance.FileExists(null, file))
				throw new AceException("Cannot find skin file '{0}'", file);
			
			XmlDocument xd = new XmlDocument();
			if (!AceFile.Instance.TryReadUserXmlFile(null, xd, file)) {
				Logger.WriteInfo("Failed to load default skin file {0}", file);
			} else {
				// The skin's name is the last path segment of the options file name without .skin,
				// e.g. "sub\Blue.skin" gives "Blue".
				m_CurrentSkin = new AceSkin(fname - (rx)@"^(.*?\\)?([^\\]+)\.skin$" / "$2");
				m_CurrentSkin.XmlDoc = xd;
				m_CurrentSkin.SkinPath = file;
			}
			
			m_CurrentSkin.CreateCssSkin(false);

			m_Watcher.Path = Path.GetDirectoryName(file);
			m_Watcher.Filter = Path.GetFileName(file);
			m_Watcher.NotifyFilter = NotifyFilters.LastWrite;

			m_Watcher.EnableRaisingEvents = true;

			// The first Images element with Default="True" is chosen unless an element's Name
			// equals the saved images name. A later name match overrides any earlier choice, and
			// with neither the index is 0. Example: A marked Default and B named as saved yields
			// index 1.
			XmlNodeList imagesNodes = xd.GetElementsByTagName("Images");
			string currentImagesName = AceBase.ApplicationOptions.SkinImagesName;
			skinImagesList.Clear();
			int defaultImagesIdx = -1;
			for (int i = 0; i < imagesNodes.Count; i++) {
				XmlElement imagesNode = imagesNodes.Item(i) as XmlElement;
				if (imagesNode.GetAttribute("Default") == "True" && defaultImagesIdx == -1)
					defaultImagesIdx = i;
				string imagesName = imagesNode.GetAttribute("Name");
				skinImagesList.Add(imagesName);
				if (imagesName == currentImagesName)
					defaultImagesIdx = i;
			}
			if (defaultImagesIdx == -1)
				defaultImagesIdx = 0;
			if (skinImagesList.Count > 0)
				currentImagesName = skinImagesList[defaultImagesIdx];

			// With no Images elements Item returns null, so the three image folders keep the
			// "2020" values and the saved images name is written back unchanged.
			XmlElement imagesElement = imagesNodes.Item(defaultImagesIdx) as XmlElement;
			string dir = "2020";
			string altdir = "2020";
			string alt2dir = "2020";
			if (imagesElement != null) {
				dir = imagesElement.GetAttribute("Dir");
				altdir = imagesElement.GetAttribute("AltDir");
				alt2dir = imagesElement.GetAttribute("AltDir2");
				currentImagesName = imagesElement.GetAttribute("Name");
			}

			ImageLoader.ImageDirectory = dir;
			ImageLoader.AltImageDirectory = altdir;
			ImageLoader.Alt2ImageDirectory = alt2dir;
			AceBase.ApplicationOptions.SkinImagesName = currentImagesName;

			OnCurrentSkinChanged(SkinChangeKind.Color | SkinChangeKind.Font | SkinChangeKind.Image);


			// be sure we are watching changes of SkinFileName in application options
			AceApplicationOptions opts = AceBase.ApplicationOptions;
			// Same remove-then-add pattern as the watcher, so an option change triggers one
			// reload.
			opts.SkinFileChanged -= new EventHandler(HandleSkinFileChanged);
			opts.SkinFileChanged += new EventHandler(HandleSkinFileChanged);

			Logger.WriteInfo("Done loading default skin");
		}

		/// <summary>
		/// Returns the live list rather than a copy; its contents change on the next LoadSkin.
		/// </summary>
		public List<string> GetSkinImagesList() {
			return skinImagesList;
		}

		private void HandleSkinFileChanged(object sender, EventArgs e) {
			LoadSkin();
		}

		/// <summary>
		/// Does nothing while the bar is absent. Off the bar's thread the call is queued with
		/// BeginInvoke and runs again there, using a delegate cached on first use. On that thread
		/// it clears the skin cache, clears the image cache only when Image is among the kinds,
		/// notifies the tool strip renderer and raises CurrentSkinChanged.
		/// </summary>
		public void OnCurrentSkinChanged(SkinChangeKind changeKind, object data = null) {
			if (MziGui.Application.AceBar == null)
				return;
			if (MziGui.Application.AceBar.InvokeRequired) {
				if (m_Delegate == null)
					m_Delegate = OnCurrentSkinChanged;
				MziGui.Application.AceBar.BeginInvoke(m_Delegate, changeKind, data);
				return;
			}
			m_CurrentSkin.ClearCache();
			if ((changeKind & SkinChangeKind.Image) != 0)
				ImageLoader.ClearCache();

			MziToolStripRenderer.OnSkinChanged();

			if (CurrentSkinChanged != null)
				CurrentSkinChanged(this, new SkinEventArgs(changeKind, data));
		}

		private delegate void OnCurrentSkinChangedDelegate (SkinChangeKind changeKind, object data);
		private OnCurrentSkinChangedDelegate m_Delegate = null;

		void m_Watcher_Changed(object sender, FileSystemEventArgs e) {
			Logger.WriteInfo("Default skin changed, reload skins");
			LoadSkin();
		}

		private AceSkin m_CurrentSkin;

		[AceObject]
		[GlobalizedCategory("מאפיינים")]
		[DisplayName("אוסף סגנונות נוכחי")]
		public AceSkin CurrentSkin {
			[System.Diagnostics.DebuggerStepThrough]
			get { return m_CurrentSkin; }
		}
		#endregion

		/// <summary>
		/// A null sub-entry name always applies. Primary and SecondaryAsc fields take Up and Down,
		/// Review and SecondaryDesc also take StrongUp and StrongDown, and any other stance type
		/// takes none.
		/// </summary>
		private bool isFieldStance(FieldInfo fi, string stance) {
			if (stance == null) return true;
			StanceType ST = fi.Stance.Type;
			switch (ST) {
				case StanceType.Primary:
				case StanceType.SecondaryAsc:
					return stance == (rx)@"^(Up|Down)$";
				case StanceType.Review:
				case StanceType.SecondaryDesc:
					return stance == (rx)@"^(Strong)?(Up|Down)$";
				default:
					return false;
			}

		}

		/// <summary>
		/// For each Field named generic, adds a sibling Field named after the lowercased symbol
		/// unless the parent already has one. The new Field is marked New="yes", placed first, and
		/// gets copies of the generic children that have no Name or whose Name passes
		/// isFieldStance.
		/// </summary>
		private void NewFieldDupDrawStyle(XmlNode root, FieldInfo fieldInfo) {
			if (fieldInfo == null) return;
			string SS = ((CoreStringObject)fieldInfo).Symbol.ToLower();
			foreach (XmlElement genF in root.SelectNodes( @"//Field[@Name='generic']" )) {
				XmlNode prt = genF.ParentNode;
				if (prt.SelectSingleNode("./Field[@Name='" + SS + "']") != null) continue;
				
				XmlElement field = root.OwnerDocument.CreateElement("Field");
				field.SetAttributeNode(root.OwnerDocument.CreateAttribute("Name"));
				field.Attributes["Name"].Value = SS;
				field.SetAttributeNode(root.OwnerDocument.CreateAttribute("New"));
				field.Attributes["New"].Value = "yes";
				prt.PrependChild(field);
				foreach (XmlElement subFld in genF.ChildNodes.OfType<XmlElement>()) {
					if (subFld.Attributes["Name"] == null || isFieldStance(fieldInfo, subFld.Attributes["Name"].Value)) {
						field.AppendChild( subFld.Clone() );
					}
				}
			}
		}

		/// <summary>
		/// Saves and notifies only when the skin reports that the size changed.
		/// </summary>
		public void ChangeFontSize(int delta) {
			if (!CurrentSkin.ChangeFontSize(delta))
				return;
			SaveSkin();
			OnCurrentSkinChanged(SkinChangeKind.Font);
		}

		/// <summary>
		/// Runs the style editor on the live XML and returns true only for OK. The target node is
		/// the control's private style Control if it has one, else the Control named after its
		/// type, then the generic Control, then the document root.
		/// </summary>
		public bool ShowStyleDialog(object obj, FieldInfo fieldInfo) {
			StringWriter sw = new StringWriter();
			CurrentSkin.XmlDoc.Save(sw);
			string prevXml = sw.ToString();
			object ctrl = MziControlHelper.GetObjectToStyle(obj);
			AceControlBase ac = ctrl as AceControlBase;
			// Keeps only the text after the last dot, e.g. "A.B.Grid" gives "Grid"; objects that
			// are not AceControlBase but implement IMziObject use "Mzi".
			string ctType = ctrl == null ? null : ctrl.GetType().ToString() - (rx)@".*\." / "";
			if (ac == null && ctrl is IMziObject) ctType = "Mzi";
			bool NeedPrivateStyle = ac != null && ac.PrivateStyle != null;
			string newStyleID = !NeedPrivateStyle ? null :
				CurrentSkin.PrivateStyleID(ac.PrivateStyle ?? ac.PrivateColorRef ?? "");
			string colorRef = ac != null ? ac.PrivateColorRef : null;
			XmlNode root = CurrentSkin.XmlDoc.DocumentElement, cntrl = null;
			if (NeedPrivateStyle)
				cntrl = root.SelectSingleNode("//Control[@Name='" + newStyleID + "']");
			else if (obj != null) {
				if (ctType != null)
					cntrl = root.SelectSingleNode("//Control[@Name='" + ctType + "']"); // for compatibility with old skins
				if (cntrl == null)
					cntrl = root.SelectSingleNode("//Control[@Name='generic']");
			}
			if (cntrl == null)
				cntrl = root;

			// On OK, placeholders still marked New="yes" are removed and the New mark is stripped
			// from those marked "no"; other outcomes restore the snapshot.
			NewFieldDupDrawStyle(cntrl, fieldInfo);
			
			StyleEdit SE = new StyleEdit(cntrl, NeedPrivateStyle, fieldInfo == null ? null : ((CoreStringObject)fieldInfo).Symbol.ToLower(), colorRef);
			DialogResult DR = SE.ShowDialog(MziGui.Application.AceBar);
			if (DR == DialogResult.OK) {
				foreach (XmlNode nw in cntrl.SelectNodes(@"//Field[@New='yes']").Cast<XmlNode>().ToList()) 
					nw.ParentNode.RemoveChild(nw);
				foreach (XmlNode nw in cntrl.SelectNodes(@"//Field[@New='no']").Cast<XmlNode>().ToList()) 
					nw.Attributes.RemoveNamedItem("New");

				// With a private style, global apply turns the private Control into the type's
				// shared one: an existing Control for the type is dropped, the private one
				// renamed, and the control's private style cleared.
				if (SE.ApplyGlobal) {
					if (NeedPrivateStyle) {
						XmlNode rm = root.SelectSingleNode("//Control[@Name='" + ctType + "']"); // for compatibility with old skins
						if (rm != null)
							rm.ParentNode.RemoveChild(rm);
						cntrl.Attributes["Name"].Value = ctType;
						ac.PrivateStyle = null;
					}
					SaveIfChanged(prevXml);
				} else {
					if (ac != null)
						ac.PrivateStyle = cntrl.InnerXml;
					CurrentSkin.LoadXml(prevXml);
					if (newStyleID != null) {
						XmlNode rm = root.SelectSingleNode("//Control[@Name='" + newStyleID + "']");
						rm.ParentNode.RemoveChild(rm);
					}
				}
			} else if (DR == DialogResult.Abort) { // reset color
				if (NeedPrivateStyle) ac.PrivateStyle = null;
				CurrentSkin.LoadXml(prevXml);
			} else {
				CurrentSkin.LoadXml(prevXml);
			}
			// Every outcome, cancel included, notifies all change kinds.
			Instance.OnCurrentSkinChanged(SkinChangeKind.Color | SkinChangeKind.Font | SkinChangeKind.Image);
			return DR == DialogResult.OK;
		}

		/// <summary>
		/// Skins without color references are refused with a message. The dialog gets the live root
		/// and the snapshot string.
		/// </summary>
		public void ShowColorRefDialog(object obj) {
			if (CurrentSkin.ColorRefs.Count == 0) {
				AceMessageBox.Show("סגנון", "לא ניתן לערוך סגנון ישן");
				return;
			}
			StringWriter sw = new StringWriter();
			CurrentSkin.XmlDoc.Save(sw);
			string prevXml = sw.ToString();
			XmlNode root = CurrentSkin.XmlDoc.DocumentElement;
			string currentPrivateColorRef = null;
			AceControlBase ctrl = obj as AceControlBase;
			if (ctrl != null)
				currentPrivateColorRef = ctrl.PrivateColorRef;
			ColorRefsEditor cre = new ColorRefsEditor(root, prevXml, obj);
			DialogResult DR = cre.ShowDialog(MziGui.Application.AceBar);
			// CSS files are removed before either branch. SaveIfChanged regenerates them through
			// SaveSkin; otherwise CreateCssSkin is called directly.
			CurrentSkin.RemoveSkinCssFiles();
			if (DR == DialogResult.OK) {
				if (!SaveIfChanged(prevXml))
					CurrentSkin.CreateCssSkin(false);
			} else {
				// Restores both the control's private color reference and the whole document from
				// the snapshot.
				XmlDocument newXd = new XmlDocument();
				if (ctrl != null)
					ctrl.PrivateColorRef = currentPrivateColorRef;
				newXd.LoadXml(prevXml);
				CurrentSkin.XmlDoc = newXd;
				CurrentSkin.CreateCssSkin(true);
			}
			Instance.OnCurrentSkinChanged(SkinChangeKind.Color | SkinChangeKind.Font | SkinChangeKind.Image);
		}

		#region Static

			/// <summary>
			/// Applies the style's colors and font to the control and, recursively, to each of its
			/// descendants.
			/// </summary>
			public static void SimpleApplyDrawStyle(Control c, DrawStyle ds) {
			if (c == null || ds == null) return;
			c.ForeColor = ds.ForeColor;
			c.BackColor = ds.BackColor;
			c.Font = ds.Font;
			foreach (Control crl in c.Controls)
				SimpleApplyDrawStyle(crl, ds);
		}

		/// <summary>
		/// Fills the whole bounds with the back color, then draws the value on one line without
		/// wrapping or trimming. RightToLeft.Yes sets the RTL flag, No clears it, and Inherit
		/// leaves it alone. A formatter gets the bounds width; otherwise ToString is used, and null
		/// draws an empty string.
		/// </summary>
		static public int DrawTextWithStyle(System.Drawing.Graphics graphics, object val, System.Drawing.Rectangle bounds, Formatter formatter, DrawStyle ds, RightToLeft rtl, System.Drawing.StringAlignment textAlign, System.Drawing.StringAlignment lineAlign) {
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			using (System.Drawing.SolidBrush BackBrush = new System.Drawing.SolidBrush(ds.BackColor)) {
				graphics.FillRectangle(BackBrush, bounds);
			}
			System.Drawing.Font font = ds.Font;
			System.Drawing.RectangleF strRect = bounds;
			System.Drawing.StringFormat strFormat = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
			strFormat.Trimming = System.Drawing.StringTrimming.None;
			strFormat.Alignment = textAlign;
			strFormat.LineAlignment = lineAlign;
			if (rtl == RightToLeft.Yes)
				strFormat.FormatFlags |= System.Drawing.StringFormatFlags.DirectionRightToLeft;
			else if (rtl == RightToLeft.No)
				strFormat.FormatFlags &= ~System.Drawing.StringFormatFlags.DirectionRightToLeft;
			string valstr = string.Empty;
			if (val != null) {
				if (formatter != null) {
					valstr = formatter.ToString(val, val.GetType(), bounds.Width);
				} else {
					valstr = val.ToString();
				}
			}
			// With error display off, values that start with an !word! marker or equal one of the
			// two not-a-number texts are blanked.
			if (!AceBase.ApplicationOptions.DisplayErrors) {
				if (valstr == (rx)@"^\s*!\w+!") valstr = "";
				if (valstr == "לא מספר" || valstr == "NaN") valstr = "";
			}
			using (System.Drawing.SolidBrush ForeBrush = new System.Drawing.SolidBrush(ds.ForeColor)) {
				graphics.DrawString(valstr, font, ForeBrush, strRect, strFormat);
			}
			return 0;
		}

		public static int DrawTextWithStyle(System.Drawing.Graphics graphics, object val, System.Drawing.Rectangle bounds, Formatter formatter, DrawStyle ds, RightToLeft rtl, System.Drawing.StringAlignment Align) {
			return DrawTextWithStyle(graphics, val, bounds, formatter, ds, rtl, Align, System.Drawing.StringAlignment.Center);
		}

		/// <summary>
		/// Right maps to Far and Left to Near horizontally; Top maps to Near and Bottom to Far
		/// vertically; anything unlisted stays centered.
		/// </summary>
		public static int DrawTextWithStyle(System.Drawing.Graphics graphics, object val, System.Drawing.Rectangle bounds, Formatter formatter, DrawStyle ds, RightToLeft rtl, System.Drawing.ContentAlignment contentAlign) {
			System.Drawing.StringAlignment TextAlign = System.Drawing.StringAlignment.Center, LineAlign = System.Drawing.StringAlignment.Center;
			switch (contentAlign) {
				case System.Drawing.ContentAlignment.TopRight: TextAlign = System.Drawing.StringAlignment.Far; LineAlign = System.Drawing.StringAlignment.Near; break;
				case System.Drawing.ContentAlignment.MiddleRight: TextAlign = System.Drawing.StringAlignment.Far; LineAlign = System.Drawing.StringAlignment.Center; break;
				case System.Drawing.ContentAlignment.BottomRight: TextAlign = System.Drawing.StringAlignment.Far; LineAlign = System.Drawing.StringAlignment.Far; break;
				case System.Drawing.ContentAlignment.TopCenter: TextAlign = System.Drawing.StringAlignment.Center; LineAlign = System.Drawing.StringAlignment.Near; break;
				case System.Drawing.ContentAlignment.MiddleCenter: TextAlign = System.Drawing.StringAlignment.Center; LineAlign = System.Drawing.StringAlignment.Center; break;
				case System.Drawing.ContentAlignment.BottomCenter: TextAlign = System.Drawing.StringAlignment.Center; LineAlign = System.Drawing.StringAlignment.Far; break;
				case System.Drawing.ContentAlignment.TopLeft: TextAlign = System.Drawing.StringAlignment.Near; LineAlign = System.Drawing.StringAlignment.Near; break;
				case System.Drawing.ContentAlignment.MiddleLeft: TextAlign = System.Drawing.StringAlignment.Near; LineAlign = System.Drawing.StringAlignment.Center; break;
				case System.Drawing.ContentAlignment.BottomLeft: TextAlign = System.Drawing.StringAlignment.Near; LineAlign = System.Drawing.StringAlignment.Far; break;
			}
			return DrawTextWithStyle(graphics, val, bounds, formatter, ds, rtl, TextAlign, LineAlign);
		}

		/// <summary>
		/// The background is sized by MeasureString. For right-to-left or far-aligned formats it is
		/// shifted left by the text width. Example with loc.X 100 and width 40: shifted gives x 56,
		/// width 44; unshifted gives x 96, width 40.
		/// </summary>
		public static void DrawTextWithStyle(System.Drawing.Graphics graphics, string text, System.Drawing.PointF loc, DrawStyle ds, System.Drawing.StringFormat sf) {
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			System.Drawing.Font font = ds.Font;
			System.Drawing.Color back = ds.BackColor;
			int dragB = 0;
			if ((sf.FormatFlags & System.Drawing.StringFormatFlags.DirectionRightToLeft) == System.Drawing.StringFormatFlags.DirectionRightToLeft ||
				sf.Alignment == System.Drawing.StringAlignment.Far) dragB = -1;
			System.Drawing.SizeF sz = graphics.MeasureString(text, font);
			using (System.Drawing.SolidBrush Background = new System.Drawing.SolidBrush(back)) {
				graphics.FillRectangle(Background, loc.X + dragB * sz.Width - BackgroundOffset, loc.Y, sz.Width - dragB * BackgroundOffset, sz.Height);
			}
			using (System.Drawing.SolidBrush Forecolor = new System.Drawing.SolidBrush(ds.ForeColor)) {
				graphics.DrawString(text, font, Forecolor, loc, sf);
			}
		}

		/// <summary>
		/// Pads the bounds by the offset and draws the text into the padded rectangle, shifting
		/// only for right-to-left, near-aligned text. Example with X 100 and width 40: shifted
		/// gives x 64, width 44; unshifted gives x 96, width 44.
		/// </summary>
		public static void DrawTextWithStyle(System.Drawing.Graphics graphics, string text, System.Drawing.RectangleF bounds, DrawStyle ds, System.Drawing.StringFormat sf) {
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			System.Drawing.Font font = ds.Font;
			System.Drawing.Color back = ds.BackColor;
			System.Drawing.PointF loc = new System.Drawing.PointF(bounds.X, bounds.Y);
			int dragB = 0;
			if ((sf.FormatFlags & System.Drawing.StringFormatFlags.DirectionRightToLeft) == System.Drawing.StringFormatFlags.DirectionRightToLeft &&
				sf.Alignment == System.Drawing.StringAlignment.Near) dragB = -1;
			System.Drawing.SizeF sz = bounds.Size;
			// This local value shadows the class constant. Its sign flips with dragB, while the
			// width below uses the constant as is.
			int BackgroundOffset = (dragB < 0 ? -AceSkinManager.BackgroundOffset : AceSkinManager.BackgroundOffset);
			System.Drawing.RectangleF newBounds = new System.Drawing.RectangleF(loc.X + dragB * sz.Width - BackgroundOffset, bounds.Y, sz.Width + AceSkinManager.BackgroundOffset, sz.Height);
			using (System.Drawing.SolidBrush Background = new System.Drawing.SolidBrush(back)) {
				graphics.FillRectangle(Background, newBounds.X, newBounds.Y, newBounds.Width, newBounds.Height);
			}
			using (System.Drawing.SolidBrush Forecolor = new System.Drawing.SolidBrush(ds.ForeColor)) {
				graphics.DrawString(text, font, Forecolor, newBounds, sf);
			}
		}

		/// <summary>
		/// Measures the laid-out width of the whole string as a character range in a 1000 by 1000
		/// box and rounds the right edge to the nearest pixel, e.g. 37.6 gives 38; no regions gives
		/// 0.
		/// </summary>
		public static int MeasureDisplayStringWidth(System.Drawing.Graphics graphics, string text, System.Drawing.Font font) {
			System.Drawing.StringFormat format = new System.Drawing.StringFormat();
			System.Drawing.RectangleF rect = new System.Drawing.RectangleF(0, 0, 1000, 1000);
			System.Drawing.CharacterRange[] ranges ={ new System.Drawing.CharacterRange(0, text.Length) };

			System.Drawing.Region[] regions = new System.Drawing.Region[1];

			format.SetMeasurableCharacterRanges(ranges);

			regions = graphics.MeasureCharacterRanges(text, font, rect, format);
			if (regions.Length == 0) return 0;
			rect = regions[0].GetBounds(graphics);
			return (int)(rect.Right + 0.5f);
		}

		#endregion

	}
}
