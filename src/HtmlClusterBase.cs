/*
 * Streams cluster data to an HTML page as JS messages. Cluster definitions and database queries
 * are loaded once per process from web/clusters.xml into static dictionaries. On each update the
 * current ClusterId is compared with the last one sent, and when it changes, cluster.new (context
 * values) and cluster.columns go out before cluster.newdata. Later changes go as cluster.updates.
 * DoSend drops cluster messages tagged with a stale id, and StringifyMessageData turns each
 * message kind into its JSON text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using fastJSON;
using Lanralin;
using Lanralin.Core;
using Lanralin.CoreClient;
using Lanralin.Collections;
using System.Threading;

namespace Solvelin.Ace.UI
{
  using Xml = System.Xml;
  using Stack = System.Collections.Generic.Stack<string>;
  using JSonParams = fastJSON.JSONParameters;


  public abstract class HtmlClusterBase : HtmlCtrlBase
  {
    static System.Xml.Linq.XElement m_xmlcluster;
    static Lanralin.Collections.DSi<string> m_htmlClusters;
    static Lanralin.Collections.DSi<string> m_DbQueries;
    protected string m_lastClusterId;
    protected Lanralin.Core.Context m_LastContext;
    protected int m_RowsCount;

    protected static System.Xml.Linq.XElement XmlCluster {
      get { return m_xmlcluster; }
    }

    protected static Lanralin.Collections.DSi<string> ClustersFields {
      get { return m_htmlClusters; }
    }

    static HtmlClusterBase()
    {
      LoadCachedHtmlClusters();
    }

    public HtmlClusterBase(string htmlPage) : base(htmlPage)
    {
    }

    public static void ReloadHtmlClusters()
    {
      // Clearing the cached element defeats the guard in LoadCachedHtmlClusters, so the file is
      // read again.
      m_xmlcluster = null; 
      LoadCachedHtmlClusters();
    }

    static void LoadCachedHtmlClusters()
    {
      if(m_xmlcluster != null) return;

      m_htmlClusters = new Lanralin.Collections.DSi<string>();
      m_DbQueries = new Lanralin.Collections.DSi<string>();
      string hfile = AceFile.Instance.GetFile(null, "web", "clusters.xml");
      // A missing file throws, and because this runs from the static constructor it stops the type
      // from initialising.
      if(hfile == null) throw (E)"oops..missing clusters.xml";

      string hstr = File.ReadAllText(hfile).Trim();
      var xml = System.Xml.Linq.XElement.Parse(hstr);

      // Descendants walks nested elements as well as direct children. An id seen twice is accepted
      // only if its text matches; otherwise it throws.
      foreach(var x in xml.Element("clusters").Descendants())
      {
        string id = x.Name.LocalName, val = x.Value, dummyVal=string.Empty;
        if(m_htmlClusters.TryGetValue(id, out dummyVal))
        {
          if(val != dummyVal)
            throw (E)"oops..cql constraint violation";
        } else {
          m_htmlClusters.Add(id, val);
        }
      }
      foreach(var x in xml.Element("dbqueries").Descendants())
      {
        string id = x.Name.LocalName, val = x.Value;
        m_DbQueries.Add(id, val);
      }
      m_xmlcluster = xml;
    }

    public static string GetDbQuery(string id)
    {
      // Starts as null and is filled only by the lookup.
      string query = null;
      m_DbQueries.TryGetValue(id, out query);
      return query;
    }

    protected virtual void SetHtmlCluster(object param)
    {
      // The context is carried over to the new cluster, which also takes the current ActiveStatus
      // as its Enabled state.
      m_LastContext = Cluster.Context; //save context...
      string clusterString = param as string;
      Cluster = CoreClient.CreateCluster(clusterString, this);
      Cluster.Context = m_LastContext;
      Cluster.Enabled = ActiveStatus;
      OnClusterChanged();
    }

    protected override void DoSend(JSMessage msg)
    {
      // Any kind starting with "cluster" whose Info is not the current id is dropped. For example,
      // a cluster.updates queued for id "7" is discarded once the id has moved to "8".
      if(msg.Kind == (rx)"^cluster" && m_lastClusterId != msg.Info)
        return;

      base.DoSend(msg);

      if(msg.Kind == "cluster.newdata"  &&
         m_lastClusterId == msg.Info &&
         HasOptionToolbar)
      {
        // The worker captures the id and checks it again before sending. Assets fetched for a
        // cluster that has since been replaced are therefore not sent.
        var cid = m_lastClusterId;
        Thread th = new Thread(new ThreadStart(() => {
          var assets = Lanralin.CoreClient.CoreClient.Instance.GetAvailableBaseAssets();
          if(assets != null) if(cid == m_lastClusterId)
            SendFromWorker("optsassets", m_lastClusterId, assets);
        }));
        th.IsBackground = true; th.Start();
      }
    }

    public override void OnClusterUpdate(ClusterUpdates updates)
    {
      lock(m_SyncObj) {
        // Comparison and resend happen under the lock, so cluster.new and cluster.columns go out
        // once per id, ahead of its first data message.
        bool isNewData = m_lastClusterId != Cluster.ClusterId;

        if(isNewData)
        {
          m_lastClusterId = Cluster.ClusterId;
          Send("cluster.new", m_lastClusterId, AppendContext());
          Send("cluster.columns", m_lastClusterId, Cluster.Columns);
        }

        // A non-null update with no cells stops here, after any new-cluster headers. A null update
        // still sends a data message.
        if(updates != null && updates.Cells.Count == 0) return;

        string jsFuncName = "cluster.updates";
        if(isNewData) jsFuncName = "cluster.newdata";

        Send(jsFuncName, m_lastClusterId, updates);
      }
    }

    protected override void OnReplaceCluster(Lanralin.CoreClient.ItemList itemList)
    {
      base.OnReplaceCluster(itemList);
      OnClusterItemsChanged();
    }

    protected override void OnReplaceCluster(Lanralin.Core.Item item)
    {
      base.OnReplaceCluster(item);
      OnClusterItemsChanged();
    }

    protected override string StringifyMessageData(JSMessage msg)
    {
      switch(msg.Kind)
      {
        case "cluster.new":
          return ClusterNew2JSON(msg);

        case "cluster.columns":
          return ClusterColumns2JSON(msg.Data as Lanralin.Core.FieldInfoList);

        case "cluster.highlights-off":
          return ClusterUpdates2JSON(msg.Data as Lanralin.CoreClient.ClusterUpdates, true);

        case "cluster.newdata":
        case "cluster.updates":
          return ClusterUpdates2JSON(msg.Data as Lanralin.CoreClient.ClusterUpdates);

        case "optsassets": {
          var assets = msg.Data as List<Tuple<string, string>>;

          if (assets == null) {
            Logger.WriteError("null base assets response {0}", msg.Data ?? ""); 
            return "{}"; 
          }

          string jsonString = JSON.Instance.ToJSON(msg.Data, HtmlCtrlBase.jsonParams);
          // The array is wrapped as {"BaseAssetsResult": ...} and then escaped for embedding in a
          // JavaScript string literal.
          string formattedJsonString = string.Format("{{ \"BaseAssetsResult\": {0} }}", jsonString);
          string escapedString = System.Web.HttpUtility.JavaScriptStringEncode(formattedJsonString);

          return escapedString;
        }
      }

      return base.StringifyMessageData(msg);
    }

    string ClusterNew2JSON(JSMessage msg)
    {
      var d = (DSi<object>)msg.Data;
      var sb = new System.Text.StringBuilder();

      sb.Append("{");

      bool first = true;
      foreach(var kv in d)
      {
        if(first == false) sb.Append(",");
        // Each context key/value is written as a quoted string pair. The trailing space does not
        // affect the JSON.
        sb.AppendFormat("\"{0}\":\"{1}\" ", kv.Key, kv.Value);
        first = false;
      }

      sb.Append("}");

      return sb.ToString();
    }

    string ClusterColumns2JSON(Lanralin.Core.FieldInfoList fields) 
    {
      // A null or empty list is logged and replaced by an empty object.
      if(fields == null || fields.Count == 0) {
        Logger.WriteError("ClusterColumns2JSON(): Unknown cluster fields ({0})", fields == null ? "null" : "length=0");
        return "{}";
      }

      var sb = new System.Text.StringBuilder();
      sb.Append("{\"GetClusterColumnsResult\":[");

      for(int i=0; i < fields.Count; i++)
      {
        Lanralin.Core.FieldInfo fld = fields[i];
        sb.Append("{");
        sb.AppendFormat("\"Symbol\":{0},", NormalizeJson(fld.Symbol));
        sb.AppendFormat("\"FullSymbol\":{0},", NormalizeJson(fld.FullSymbol));
        sb.AppendFormat("\"Align\":{0},", NormalizeJson(fld.Align));
        sb.AppendFormat("\"DataTypeString\":{0},", NormalizeJson(fld.DataTypeString));
        sb.AppendFormat("\"Header\":{0},", NormalizeJson(fld.Header));
        sb.AppendFormat("\"InternalId\":{0},", NormalizeJson(fld.InternalId));
        sb.AppendFormat("\"IsChain\":{0},", NormalizeJson(fld.IsChain));
        sb.AppendFormat("\"IsEditable\":{0},", NormalizeJson(fld.IsEditable));
        sb.AppendFormat("\"IsInternal\":{0},", NormalizeJson(fld.IsInternal));
        sb.AppendFormat("\"Name\":{0},", NormalizeJson(fld.Name));
        sb.AppendFormat("\"RightToLeft\":{0},", NormalizeJson(fld.RightToLeft));
        // Formatter is emitted only when present. Width comes last without a comma, so each object
        // closes validly either way.
        if(fld.Formatter != null)
          sb.AppendFormat("\"Formatter\":{0},", NormalizeJson(fld.Formatter));
        sb.AppendFormat("\"Width\":{0}", fld.Width);
        sb.Append("}");
        if(i < fields.Count - 1) sb.Append(",");
      }

      sb.Append("]}");
      return sb.ToString();
    }

    [DefaultValue(false)]
    protected bool IsAccountable { get; set; }

    /// <summary>
    /// Calls base.Send directly, skipping any Send override in derived classes.
    /// </summary>
    private void SendFromWorker(string kind, string info, object data)
    {
      base.Send(kind, info, data);
    }

    protected virtual string ClusterUpdates2JSON(Lanralin.CoreClient.ClusterUpdates updates, bool forceEmpty=false)
    {
      // Produces a fragment without outer braces. A null update yields null, and forceEmpty lets
      // highlights-off send "Cells":[] even with no cells.
      if(updates == null || (!forceEmpty && updates.Cells.Count==0)) return null;

      var sb = new System.Text.StringBuilder();

      sb.Append("\"Cells\":[");

      for(int i=0; i < updates.Cells.Count; i++)
      {
        var upd = updates.Cells[i];
        sb.Append("{");
        // Quote characters are removed from the cell values themselves, not from a copy. A value
        // like say "hi" becomes say hi before it is formatted.
        upd.Value = upd.Value.Replace("\"", ""); //JS ignores
        upd.Value = upd.Value.Replace("'", ""); //JS ignores
        sb.AppendFormat("\"Column\":{0}, \"Row\":{1},\"Stance\":{2},\"Value\":\"{3}\"",
          upd.ColumnIndex, upd.RowIndex, (int)upd.Stance, upd.Value);
        sb.Append("}");
        if(i < updates.Cells.Count-1) sb.Append(",");
      }

      sb.Append("],");
      // The last reported row count is kept for derived classes.
      m_RowsCount = updates.RowsCount;
      sb.AppendFormat("\"Error\":\"\", \"RowsCount\":{0}", updates.RowsCount);

      sb = sb.Replace("\r", ""); // javascript fails on '\r'
      sb = sb.Replace("\n", ""); // javascript fails on '\n'

      return sb.ToString();
    }

    protected DSi<object> AppendContext(DSi<object> d = null)
    {
      if(d == null) d = new DSi<object>();

      Context c = Cluster.Context;
      if(c != null) {
        foreach (var kv in c.Values)
          d[kv.Key] = kv.Value;
      }

      return d;
    }

    protected override void OnHtmlReady()
    {
      lock(m_SyncObj) {
        // Clearing the id makes the call below count as new data. With a null update it sends
        // cluster.new, cluster.columns and a data message with null content.
        m_lastClusterId = null;
        OnClusterUpdate(null);
      }

      if (ActiveStatus)
      {
        if (Lanralin.CoreClient.CoreClient.Instance.DEBUG) Logger.WriteVerbose("HtmlClusterBase.OnHtmlReady() - forcing cluster updates");
        CoreClient.ForceClustersUpdatesNow(true);
      }
    }
  }
}
