/*
 * Opens a details view for an item, either as a floating frame window over the control's mesh or
 * inside a given splitter panel. A single lazily created instance loads a map from item view type
 * to template file from the user's XML file, once per process. Items whose view type has no
 * mapping fall back to Stock.template, and the alt flag asks for an alternative file. Before
 * opening a floating window, Show looks for an open window or floating details article already
 * showing the same item and brings it forward instead. After a template loads, each real-time
 * control in the article receives the item, and cluster updates are requested at once.
 */
namespace Solvelin.Ace.UI
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Xml;

	using Lanralin;
	using Lanralin.Core;
	using Lanralin.CoreClient;

	/// <summary>
	/// Implements opening details window on demand (e.g. press right mouse on item)
	/// </summary>
	public class DetailsWindow
	{
		#region Private Members
		/// <summary>
		/// Shared instance, created on first access through Instance.
		/// </summary>
		protected static DetailsWindow m_DetailsWindow = null;

		/// <summary>
		/// a map from type to file name
		/// </summary>
		static Dictionary<string, string> m_DetailsFiles = null;
		#endregion Private Members

		#region C'tor
		/// <summary>
		/// Singleton constructor
		/// </summary>
		private DetailsWindow()
		{
			// The map is static and loaded only while still null, so the user file is read at most
			// once per process.
			if (m_DetailsFiles == null)
			{
				m_DetailsFiles = LoadDetailsFiles("DetailsFiles.ace");
			}
		}

		/// <summary>
		/// Loads the map from view type to details file name
		/// </summary>
		/// <param name="fileName">The user file holding the definitions</param>
		/// <returns>The map, empty if the file could not be read</returns>
		static Dictionary<string, string> LoadDetailsFiles(string fileName)
		{
			// The map is created up front so every early return yields an empty map rather than
			// null, which lets Show call TryGetValue without a null check.
			Dictionary<string, string> dic = new Dictionary<string, string>();

			XmlDocument xd = new XmlDocument();

			// When the user's file cannot be read, no view type has a mapping and every item uses
			// the default template.
			if (!AceFile.Instance.TryReadUserXmlFile(CoreClient.Instance.UserId,
				xd, fileName))
			{
				return dic;
			}

			// Each File element under a DetailsFiles root gives one mapping; for example,
			// ViewType="Bond" with FileName="Bond.template" maps Bond to Bond.template.
			XmlNodeList nodes = xd.SelectNodes("DetailsFiles/File");
			if (nodes == null)
			{
				return dic;
			}

			foreach (var node in nodes)
			{
				XmlElement e = node as XmlElement;
				if (e != null)
				{
					// Indexer assignment, so a repeated ViewType keeps the last FileName;
					// GetAttribute returns an empty string for a missing attribute, so such
					// entries map to or from "".
					dic[e.GetAttribute("ViewType")] = e.GetAttribute("FileName");
				}
			}

			return dic;


		}
		#endregion C'tor

		#region Singleton pattern
		/// <summary>
		/// Singleton accessor
		/// </summary>
		public static DetailsWindow Instance
		{
			get
			{
				// First access creates the instance, which triggers the one-time map load.
				if (m_DetailsWindow == null)
				{
					m_DetailsWindow = new DetailsWindow();
				}

				return m_DetailsWindow;
			}
		}
		#endregion
		/// <summary>
		/// Show a details window
		/// </summary>
		/// <param name="control">Originating control</param>
		/// <param name="item">Item</param>
		/// <param name="type">Type of windows</param>
		/// <returns>true if displayed</returns>
		public bool Show(Control control, Item item, DetailsWindowType type, 
			bool alt = false)
		{
			// Corporate windows need no item: they skip the item checks and the name lookup, and
			// FindOpenDetailsWindow never reuses a window for them, so item may be null beyond
			// this point.
			bool ignoreItem = (type == DetailsWindowType.Corporate);

			if (!ignoreItem)
			{
				// For every other type, a null item, an empty symbol or a missing control means
				// nothing can be shown.
				if (item == null
					|| String.IsNullOrEmpty(item.Symbol)
					|| control == null)
				{
					return false;
				}
			}

			string itemName = null;
			if (!ignoreItem)
			{
				// The name comes from ItemInfo when the item is one, and otherwise from a lookup
				// by symbol; a null name stops the call before anything opens.
				ItemInfo info = item as ItemInfo;
				if (info != null)
				{
					itemName = info.Name;
				}
				else
				{
					itemName =
						CoreClient.Instance.GetItemName(item.Symbol);
				}

                if (itemName == null)
                    return false;
			}

			MziZone zone = AceBase.Application.ZoneCollection.SelectedZone;

			// An already open match wins: it is brought forward and no new window is created.
			if (FindOpenDetailsWindow(control, item, type, zone))
			{
				return true;
			}

			string fileName = null;

			// Falls back to Stock.template when the item is null (the Corporate case), has no view
			// type, or its view type has no entry in the map.
			if (item == null || item.ViewType == null
				|| !m_DetailsFiles.TryGetValue(item.ViewType, out fileName))
			{
				fileName = "Stock.template";
			}

			if (alt)
			{
				// The pattern captures the final extension, such as .template, and the replacement
				// text puts _alt in front of the captured extension.
				fileName += (rx)@"(\.\w*$)" / "_alt$1";
			}

			// The hosting mesh comes from the control, but for a notebook the mesh of its selected
			// page replaces it.
			MziMesh parentMesh = MziMesh.GetMesh(control);
			MziNotebook w = control as MziNotebook;
			if(w != null)
			{
				parentMesh = w.PageViewCollection[w.SelectedIndex].MziMesh;
			}
			if (parentMesh == null)
			{
				Logger.WriteVerbose("Details Window: No mesh for control");
				return false;
			}
			// The mesh limits how many floating frames may be open; when it refuses, the call
			// fails with only a verbose log entry.
			if (!parentMesh.IsFrameWindowsAllowed)
			{
				Logger.WriteVerbose("Details Window: Too many open floating articles");
				return false;
			}
			MziFrameWin details = 
				parentMesh.OpenDetailsArticle(fileName);

			if(details == null)
			{
				Logger.WriteError("Details Window: failed to open details file {0}", 
					fileName);
				return false;
			}
			// The IsDetails flag lets FindOpenDetailsWindow and FindVacantLocation recognise this
			// frame later; the frame is positioned before its content is filled.
			details.IsDetails = true;
			SetDetailsWindowPos(parentMesh, details);

			MziArticle details_article =
				details.MziSplitterPanel.Control as MziArticle;

			if (details_article == null)
			{
				Logger.WriteWarning("Details Window: could not find an article in the floating article?!  file={0} item={1}",
					fileName, item.FullSymbol);
				return false;
			}

			// Active controls switch to the item immediately, while inactive ones store it as
			// pending.
			foreach (MziControlView mcv in
							details_article.ControlViewCollection)
			{
				AceRTControlBase detailsControl =
					mcv.MziControl as AceRTControlBase;

				if (detailsControl != null && item != null)
				{
					if(detailsControl.ActiveStatus)
					{
						detailsControl.ReplaceActiveItem(item);
					}
					else
					{
						detailsControl.SetPendingItem(item);
					}
				}
			}
			CoreClient.Instance.ForceClustersUpdatesNow(true);

			// The frame is brought to the front, and then the mesh reasserts its z-order.
			details.BringToFront();
			parentMesh.AssureZOrder();
			return true;
		}

		/// <summary>
		/// Show a details window in the provided panel 
		/// </summary>
		/// <param name="panel">Target panel</param>
		/// <param name="item">Item</param>
		/// <param name="alt">Use the alternative details file</param>
		/// <returns>true if displayed</returns>
		public bool ShowInPanel(
						MziSplitterPanel panel,
						Item item,
						bool alt = false)
		{
			// Unlike Show, this method has no Corporate case: it requires an item with a symbol
			// and a target panel.
			if (item == null
				|| String.IsNullOrEmpty(item.Symbol)
				|| panel == null)
			{
				return false;
			}

			string itemName = null;

			ItemInfo info = item as ItemInfo;
			if (info != null)
			{
				itemName = info.Name;
			}
			else
			{
				itemName =
					CoreClient.Instance.GetItemName(item.Symbol);
			}

            if (itemName == null)
                return false;

			string fileName = null;

			// The template is chosen the same way as in Show: the mapped file for the view type,
			// or Stock.template.
			if (item.ViewType == null
				|| !m_DetailsFiles.TryGetValue(item.ViewType, out fileName))
			{
				fileName = "Stock.template";
			}
			
			if (alt)
			{
				fileName += (rx)@"(\.\w*$)" / "_alt$1";
			}

			// The template is loaded into the panel from Templates/Details, and the panel's
			// control must then be an article before the item can be set.
			if (!panel.LoadArticleFromFile(fileName, "Templates/Details"))
			{
				return false;
			}

			MziArticle details_article =
				panel.Control as MziArticle;

			if (details_article == null)
			{
				return false;
			}

			foreach (MziControlView mcv in
							details_article.ControlViewCollection)
			{
				AceRTControlBase detailsControl =
					mcv.MziControl as AceRTControlBase;

				if (detailsControl != null && item != null)
				{
					if (detailsControl.ActiveStatus)
					{
						detailsControl.ReplaceActiveItem(item);
					}
					else
					{
						detailsControl.SetPendingItem(item);
					}
				}
			}
			CoreClient.Instance.ForceClustersUpdatesNow(true);

			return true;
		}

		/// <summary>
		/// Centres the frame in the mesh, clamped to zero when the frame is larger; a mesh of
		/// 800x600 and a frame of 300x200 give (250, 200). It then tries to cascade rightwards,
		/// then leftwards, away from existing details frames, and keeps the centre point if neither
		/// search finds a spot.
		/// </summary>
		void SetDetailsWindowPos(MziMesh mesh, MziFrameWin win)
		{
			int x = (mesh.Width - win.Width) / 2;
			int y = (mesh.Height - win.Height) / 2;

			if (x < 0)
			{
				x = 0;
			}
			if (y < 0)
			{
				y = 0;
			}

			Point p = new Point(x, y);

            Point vacant = FindVacantLocation(mesh, p, 1);
            // Point.Empty signals that the search ran out of room; a real result cannot be (0,0),
            // because points within 30 pixels of the left or top edge are rejected.
            if (vacant.IsEmpty)
                vacant = FindVacantLocation(mesh, p, -1);
            if (vacant.IsEmpty)
                vacant = p;

            win.Location = vacant;
		}

		/// <summary>
		/// Searches the zone's notebook windows of the same details type for an equal item, then
		/// the details frames in the mesh of the control's page whose selected real-time control
		/// shows the same item, and returns true after bringing the match forward.
		/// </summary>
		static bool FindOpenDetailsWindow(
						Control control, Item item, 
						DetailsWindowType type, MziZone zone)
		{
			if (type == DetailsWindowType.Corporate)
			{
				return false;
			}

			foreach (MziNotebookView view in zone.WindowViewCollection)
			{
				var w = view.MziNotebook;

				if (w != null && w.DetailsType == type)
				{
					if (type == DetailsWindowType.Corporate ||
						item.Equals(w.Item))
					{
						Logger.WriteVerbose("Details Window: Found existing window {0} ({1}) type={2}",
							w.Caption, w.Item, type);
						w.BringToFront();

						return true;
					}
				}
			}

            MziPage page = MziPage.GetPage(control);
            if (page != null && page.MziMesh != null)
            {
				foreach (MziFrameWin win in page.MziMesh.AceFrameWinCollection)
				{
					if (win.IsDetails)
					{
						MziArticle article = win.MziSplitterPanel.Control as MziArticle;
						AceRTControlBase rt = article.GetSelectedControl() as AceRTControlBase;
						if (rt != null)
						{
							Item activeItem = rt.GetActiveItem();
							// An item also counts as the same when the symbols match, the shown
							// item has no context, and the requested item's context equals the
							// control's context.
							bool sameItem = item.Equals(activeItem) ||
								(item.SameSymbol(activeItem) &&
								activeItem.Context == null && item.Context != null &&
								item.Context.Equals(rt.Context));
							if (sameItem)
							{
								Logger.WriteVerbose("Details Window: Found existing floating article {0} in page {1} ({2})",
									win.Caption, page.Caption, activeItem);
								win.BringToFrontGently();
								return true;
							}
						}
					}
				}
            }
            return false;
        }

		/// <summary>
		/// Convenience overload for the Item details type.
		/// </summary>
		public bool Show(Control control, Item item, bool alt)
        {
            return Show(control, item, DetailsWindowType.Item, alt);
        }

        /// <summary>
        /// Replaces the active item on every real-time control in every article of every page,
        /// regardless of ActiveStatus; pages without a page object and panels whose status is not
        /// Ok are skipped.
        /// </summary>
        private void SetItemToAllControls(MziNotebook w, Item item)
        {
            foreach (MziPageView v in w.PageViewCollection)
            {
                MziPage p = v.MziPage;
                if (p == null)
                    continue;
                IEnumerator msi = p.MziMesh.GetEnumerator();
                while (msi.MoveNext())
                {
                    MziSplitterPanel mzs = msi.Current as MziSplitterPanel;
                    if (mzs != null && mzs.Status == MziSplitterPanel.PanelStatus.Ok)
                    {
                        MziArticle art = mzs.Control as MziArticle;
                        if (art != null && art.ControlViewCollection.Count > 0)
                        {
                            foreach (MziControlView mcv in art.ControlViewCollection)
                            {
                                AceRTControlBase detailsControl =
                                                      mcv.MziControl as AceRTControlBase;
                                if (detailsControl != null)
                                {
                                    detailsControl.ReplaceActiveItem(item);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first zone window whose notebook has the same details type and value as the
        /// given view's notebook, or null when none matches.
        /// </summary>
        MziNotebookView FindOpenDetailsWindow(MziZone zone, MziNotebookView aceWindowView)
        {
            foreach (MziNotebookView win in zone.WindowViewCollection)
            {
                MziNotebook w = win.MziNotebook;
                if (SameDetailsWindow(w, aceWindowView.MziNotebook))
                {
                    return win;
                }
            }

            return null;

        }

        /// <summary>
        /// Both offsets must be strictly below the cascade steps; with steps of 20, (100,100) and
        /// (115,119) are near, but (100,100) and (120,100) are not.
        /// </summary>
        bool IsNear(Point p1, Point p2)
        {
            if (Math.Abs(p1.X - p2.X) < AceBase.Application.Options.XCascade
                && Math.Abs(p1.Y - p2.Y) < AceBase.Application.Options.YCascade)
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Rejects points within 30 pixels of the left, right or top edge, or within 50 of the
        /// bottom, with Point.Empty. Otherwise, if a details frame sits near the point, it shifts
        /// one cascade step sideways in the given direction and one step down, then retries. With
        /// positive steps, each retry moves down, so the search stops at the bottom margin at the
        /// latest.
        /// </summary>
        Point FindVacantLocation(MziMesh mesh, Point desired, int direction)
        {
            Point p = desired;

            if (p.X > mesh.Width - 30)
            {
                return Point.Empty;
            }

            if (p.X < 30)
            {
                return Point.Empty;
            }

            if (p.Y < 30)
            {
                return Point.Empty;
            }

            if (p.Y > mesh.Height - 50)
            {
                return Point.Empty;
            }

            foreach (Control c in mesh.Controls)
            {
                MziFrameWin child = c as MziFrameWin;
                if (child != null)
                {
					// The first nearby details frame triggers a single shifted retry, and that
					// retry's result, including Point.Empty, is returned unchanged.
					if (child.IsDetails && IsNear(child.Location, desired))
					{
						p.X += direction * AceBase.Application.Options.XCascade;
						p.Y += AceBase.Application.Options.YCascade;
						p = FindVacantLocation(mesh, p, direction);
						break;
					}
                }
            }


            return p;

        }

        /// <summary>
        /// Two notebooks match only when both DetailsType and DetailsValue are equal.
        /// </summary>
        bool SameDetailsWindow(MziNotebook win, MziNotebook aceWindow)
        {

            if (win.DetailsType != aceWindow.DetailsType)
            {
                return false;
            }

            if (win.DetailsValue != aceWindow.DetailsValue)
            {
                return false;
            }

            return true;

        }
    }
}
