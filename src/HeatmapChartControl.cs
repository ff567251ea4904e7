/*
 * A market-map HTML control that keeps its page in sync with a cluster. Page notifications drive
 * property reads and writes, details dialogs and log lines. Choosing an active item swaps the main
 * column to that item's weight field. Navigation always targets the cluster's first element. A
 * one-minute timer counts cluster updates, and once the count reaches ClearMemUpdatesCount it
 * shrinks and restores the control behind a screenshot overlay.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using System.Xml.Linq;
using System.Xml.XPath;
using Lanralin.Core;
using ace = Solvelin.Ace;
using Lanralin;
using Solvelin.AIEBrowser;
using Lanralin.CoreClient;
using Lanralin.Collections;

namespace Solvelin.Ace.UI
{
  [MziControl("מפת שוק", "הצגת מפת שוק לאוכלוסיה ", "", MziControlUsage.All, "מפת שוק לאוכלוסיה")]
  [NeededTool("Solvelin.Ace.UI.ItemChooser")]
  [AceBridge(AceBridgeType.Html)]
  [TypeConverter(typeof(MziControlTypeConverter))]
  public class HeatmapChartControl : HtmlClusterBase
  {
    private Item m_LastNavigateItem;
    private Timer m_ClearMemTimer;
    private int m_UpdatesCount;
    /// <summary>
    /// Set only by OpenDetailsCmd. Once set, GetActiveItem returns it instead of the base result.
    /// </summary>
    private Item m_ActiveItem;
    /// <summary>
    /// Running id for outgoing property messages. It is post-incremented on every send, so the
    /// first message carries "0".
    /// </summary>
    private int m_MsgId;
    private bool m_ReadyForProperty;
    /// <summary>
    /// Lazily cached lookup of m_DefaultFieldSymbol. It is used when an item has no weight field of
    /// its own.
    /// </summary>
    private FieldInfo m_DefaulFieldInfo;
    [DefaultValue(1000)]
    [Saveable]
    public int ClearMemUpdatesCount
    {
      get { return m_ClearMemUpdatesCount; }
      set { m_ClearMemUpdatesCount = value; }
    }
    private int m_ClearMemUpdatesCount = 1000;
    private string m_LayoutAlgorithm = "squarified";
    private string m_LayoutDirection = "horizontal";
    private string m_MinValue = "";
    /// <summary>
    /// Column positions inside Cluster.Columns. Any code that reads them checks Columns.Count
    /// first, so a cluster with fewer columns skips that column.
    /// </summary>
    private int m_MainFieldIndex = 2;
    private int m_DisplayFieldIndex = 4;
    private string m_DefaultFieldSymbol = "market_value";

    public HeatmapChartControl() : base(AceBase.ApplicationOptions.HeatmapChartPage)
    {
      IsSingleItem = false;
    }

    protected override void DoItemNavigate(Item it)
    {
      // Cross-thread calls are re-posted to the AceBar's UI thread and return at once. The
      // navigation then runs asynchronously on that thread.
      if (MziGui.Application.AceBar.InvokeRequired)
      {
        Action d = () => DoItemNavigate(it);
        MziGui.Application.AceBar.BeginInvoke(d);
        return;
      }

      Item NavTarget = it;
      // When the cluster has elements, the first element's symbol wins over the requested item.
      if (Cluster != null && Cluster.Elements != null && Cluster.Elements.Count > 0)
        NavTarget = new Item(Cluster.Elements[0].Symbol);

      // Repeating the last navigated symbol is a no-op. This keeps the page from reloading for the
      // same target.
      if (m_LastNavigateItem != null && m_LastNavigateItem.Symbol == NavTarget.Symbol) return;
      m_LastNavigateItem = NavTarget;
      base.DoItemNavigate(NavTarget);
    }

    protected override bool IsEqualUrls(string url1, string url2)
    {
      const string skinStr = @"skin=[^&]+";
      // The pattern matches a skin parameter up to the next '&'. Removing it lets two URLs that
      // differ only in skin compare as equal.
      if(!string.IsNullOrEmpty(url1)) url1 -= (rx)(rx_i)skinStr / "";
      if(!string.IsNullOrEmpty(url2)) url2 -= (rx)(rx_i)skinStr / "";
      return base.IsEqualUrls(url1, url2);
    }

    protected override bool OnConnectToCore()
    {
      bool success = base.OnConnectToCore();
      // A fresh cluster id makes HtmlClusterBase.OnClusterUpdate treat the next update as new
      // data. It then resends cluster.new and cluster.columns.
      Cluster.GetNewClusterId(true);
      return success;
    }

    protected override void OnHtmlReady()
    {
      base.OnHtmlReady();
      TrySendTemplate("heatmapchart");
      // Each tick only checks the counter, so the reset can lag the threshold by up to a minute.
      m_ClearMemTimer = new Timer();
      m_ClearMemTimer.Interval = 60000;
      m_ClearMemTimer.Tick += new EventHandler(ClearMemoryTimer);
      m_ClearMemTimer.Start();
    }

    protected override void Dispose(bool disposing)
    {
      if(disposing && m_ClearMemTimer != null)
      {
        m_ClearMemTimer.Stop();
        m_ClearMemTimer.Dispose();
        m_ClearMemTimer = null;
      }
      base.Dispose(disposing);
    }

    private void ClearMemoryTimer(object sender, EventArgs e)
    {
      // With the default 1000, the 999th update does nothing. At 1000 or more, the control is
      // resized and the count restarts from zero.
      if (m_UpdatesCount < m_ClearMemUpdatesCount) return;
      ResizeToClearMemory();
      m_UpdatesCount = 0;
    }

    private void ResizeToClearMemory()
    {
      Logger.WriteInfo("HeatmapChart.ResizeToClearMemory {0}", Caption);
      Size s = this.Size;
      // The screenshot overlay covers the control while it collapses to 1x1 and back. Its size and
      // parent are captured first, and the lambda below removes that same overlay.
      Bitmap img = AcePrint.CaptureControl(this);
      var dummy = new BitmapControl(img);
      dummy.Size = s;
      Control parent = this.Parent;
      parent.Controls.Add(dummy);
      dummy.BringToFront();
      this.Size = new System.Drawing.Size(1, 1);
      this.Size = s;
      Timer t = new Timer();
      t.Interval = 300;
      // The overlay is removed after 300 ms. Until then, the reset control sits hidden beneath it.
      t.Tick += (sender, e) => { parent.Controls.Remove(dummy);  t.Stop(); };
      t.Start();
    }

    public override void OnClusterUpdate(ClusterUpdates updates)
    {
      base.OnClusterUpdate(updates);
      // Counts every update delivered, whatever its size. ClearMemoryTimer reads this count.
      m_UpdatesCount++;
    }
    protected override void browser__HTMLNotify(aieBrowserEventArgs e)
    {

      if (e.Url == (rx)(rx_i)@"readyforproperty")
      {
        // The page has asked for its settings. All properties are pushed to it, and a new cluster
        // id forces a full data resend.
        m_ReadyForProperty = true;
        SendProperties();
        Cluster.GetNewClusterId(true);
      } else if (e.Url == (rx)(rx_i)@"setpropertyvalue\((.*)\)")
       SetPropertyValueCmd(rx.D1);
      else if (e.Url == (rx)(rx_i)@"getpropertyvalue\((.*)\)")
        GetPropertyValueCmd(rx.D1);
      else if (e.Url == (rx)(rx_i)@"opendetails\((.*)\)")
        OpenDetailsCmd(rx.D1);
      else if(e.Url == (rx)(rx_i)@"htmllog:")
        Logger.WriteInfo("-- {0}", e.Url);
      else base.browser__HTMLNotify(e);
    }

    /// <summary>
    /// Splits the argument at commas and uses only the first two parts. For example, " MinValue , 5
    /// " sets MinValue to "5", and "a,b,c" uses "b". DisplayField replaces the column at
    /// m_DisplayFieldIndex but still returns false.
    /// </summary>
    bool SetPropertyValueCmd(string name)
    {
      var names = name.Split(new char[] { ',' });
      string PropertyValue = null;
      if (names.Length < 2)
        return false;
      name = names[0];
      name = name.Trim();
      PropertyValue = names[1];
      PropertyValue = PropertyValue.Trim();
      if (name == "LayoutAlgorithm")
      {
        this.LayoutAlgorithm = PropertyValue;
        return true;
      } else if (name == "LayoutDirection")
      {
        this.LayoutDirection = PropertyValue;
        return true;
      } else if (name == "MinValue")
      {
        this.MinValue = PropertyValue;
        return true;
      }
      else if (name == "DisplayField")
        UpdateField(PropertyValue, this.m_DisplayFieldIndex);
      return false;
    }

    /// <summary>
    /// Unknown names return false and send nothing. Known names are answered through
    /// "ongetproperty" as a name/value JSON pair.
    /// </summary>
    bool GetPropertyValueCmd(string name)
    {
      name = name.Trim();
      string PropertyValue = "";
      if (name == "LayoutAlgorithm")
        PropertyValue = LayoutAlgorithm;
      else if (name == "LayoutDirection")
        PropertyValue = LayoutDirection;
      else if (name == "MinValue")
        PropertyValue = MinValue;
      else
        return false;
      PropertyValueJs val;
      val = new PropertyValueJs();
      val.name = name;
      val.val = PropertyValue;
      string valsStr = PropertyControl.ToJson(val, false);
      Send("ongetproperty", (m_MsgId++).ToString(), valsStr);
      return true;
    }


    public override Item GetActiveItem()
    {
      if (m_ActiveItem != null) return m_ActiveItem;
      return base.GetActiveItem();
    }

    void OpenDetailsCmd(string symbol)
    {
      symbol = symbol.Trim();
      // A blank symbol, a missing cluster or an unknown item leaves m_ActiveItem unchanged and
      // opens no dialog.
      if (symbol == "" || Cluster == null)
        return;
      ItemInfo item = this.CoreClient.GetItemInfo(symbol);
      if (item == null)
        return;
      m_ActiveItem = item;
      ShowItemDialog(item);
    }
    void SendSetProperty(string prop, string val)
    {
      PropertyValueJs pval = new PropertyValueJs();
      pval.name = prop;
      pval.val = val;
      string valuesjs = PropertyControl.ToJson(pval, false);
      Send("dosetproperty", (m_MsgId++).ToString(), valuesjs);
    }
    /// <summary>
    /// DisplayField is sent only when the cluster has a column at m_DisplayFieldIndex.
    /// </summary>
    void SendProperties()
    {
      SendSetProperty("LayoutAlgorithm", m_LayoutAlgorithm);
      SendSetProperty("LayoutDirection", m_LayoutDirection);
      SendSetProperty("MinValue", m_MinValue);
      var field = DisplayField;
      if(!string.IsNullOrEmpty(field))
        SendSetProperty("DisplayField", field);
    }

    [Saveable]
    public string LayoutAlgorithm
    {
      get
      {
        return m_LayoutAlgorithm;
      }
      set
      {
        // The three layout setters only store the value. A page reads it later through
        // getpropertyvalue or SendProperties.
        if (value == m_LayoutAlgorithm)
          return;

        m_LayoutAlgorithm = value;
      }
    }

    [Saveable]
    public string LayoutDirection
    {
      get
      {
        return m_LayoutDirection;
      }
      set
      {
        if (value == m_LayoutDirection)
          return;

        m_LayoutDirection = value;
      }
    }

    [Saveable]
    public string MinValue
    {
      get
      {
        return m_MinValue;
      }
      set
      {
        if (value == m_MinValue)
          return;

        m_MinValue = value;
      }
    }

    public string DisplayField
    {
      get
      {
        if (this.Cluster == null || this.Cluster.Columns.Count <= m_DisplayFieldIndex)
          return "";
        return this.Cluster.Columns[m_DisplayFieldIndex].Symbol;
      }
    }

    /// <summary>
    /// The display column header is followed by the fixed connector and the main column header,
    /// then " - " and the base caption. '|' is replaced with a space. With only the main column
    /// present, just its header is used.
    /// </summary>
    public override string Caption
    {
      get
      {
        if (InDesignMode) return "";
        if (Cluster == null) return base.Caption;
        string subtitle = "";
        if (Cluster.Columns.Count > m_MainFieldIndex)
          subtitle += Cluster.Columns[m_MainFieldIndex].Header.Replace("|", " ");
        if (Cluster.Columns.Count > m_DisplayFieldIndex)
        {
          string title = Cluster.Columns[m_DisplayFieldIndex].Header.Replace("|", " ");
          if (!string.IsNullOrEmpty(subtitle)) subtitle = @" לפי " + subtitle;
          subtitle = title + subtitle;
        }
        return string.Format("{0} - {1}", subtitle, base.Caption);
      }
    }

    private void UpdateField(FieldInfo fld, int index, bool holdFmt = true)
    {
      // Nothing happens if the index is out of range or the symbols match ignoring case. On
      // replacement, the old format string is copied onto the passed FieldInfo itself, a new
      // cluster id is requested and the caption is refreshed.
      if (Cluster.Columns.Count > index && 0 != string.Compare(Cluster.Columns[index].Symbol, fld.Symbol, true))
      {
        FieldInfo old = Cluster.Columns[index];
        if(holdFmt && old.Formatter != null)
          fld.Formatter = new Lanralin.Core.Formatter(old.Formatter.FormatString);
        Cluster.Columns[index] = fld;
        Cluster.GetNewClusterId(true);
        base.OnCaptionChanged();
      }
    }

    private void AutoUpdateField(Item item)
    {
      if(item == null || string.IsNullOrEmpty(item.Symbol)) return;
      // For an item "X" the field symbol is "weight_X". A lookup whose Symbol equals its Name, or
      // whose Name is empty, counts as not found, and the cached market_value field is used
      // instead.
      string field = "weight_" + item.Symbol;
      FieldInfo fld = CoreClient.GetFieldInfo(field);
      if(fld.Symbol == fld.Name || fld.Name == "")
      {
        if(m_DefaulFieldInfo == null) m_DefaulFieldInfo = CoreClient.GetFieldInfo(m_DefaultFieldSymbol);
        fld = m_DefaulFieldInfo;
      }
      // The weight or default field replaces the main column without keeping the old formatter.
      UpdateField(fld, m_MainFieldIndex, false);
    }

    private void UpdateField(string symbol, int index, bool holdFmt = true)
    {
      FieldInfo fld = CoreClient.GetFieldInfo(symbol);
      UpdateField(fld, index, holdFmt);
    }

    public override bool ReplaceActiveItem(Item item)
    {
      bool ok = base.ReplaceActiveItem(item);
      // Runs after the base replacement, so the main column follows the newly active item.
      AutoUpdateField(item);
      return ok;
    }

    /// <summary>
    /// A plain double-buffered control that paints the captured bitmap at its top-left corner.
    /// ResizeToClearMemory uses it as a temporary cover.
    /// </summary>
    private class BitmapControl : UserControl
    {
      private Image m_Image;
      public BitmapControl(Image image)
      {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        m_Image = image;
      }
      protected override void OnPaint(PaintEventArgs e)
      {
        e.Graphics.DrawImage(m_Image, new Point(0, 0));
      }
    }
  }
}
