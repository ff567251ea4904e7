/*
 * A queued message for the HTML page: its kind, an info tag such as a cluster id, and a payload.
 */
using Lanralin.CoreClient;
using Lanralin.Collections;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Lanralin;
using System.Web;
using fastJSON;
using Lanralin.Core;
using Solvelin.AIEBrowser;

namespace Solvelin.Ace.UI
{
  using JSonParams = fastJSON.JSONParameters;

  [DebuggerDisplay("JSMessage: {Kind}, {Info}")]
  public class JSMessage
  {
    static long revision = 0;

    public long Revision;
    public string Kind;
    public string Info;
    public object Data;

    public JSMessage(string kind, string info = null, object data = null)
    {
      // Process-wide atomic counter, so revisions rise across threads and start at 1.
      Revision = Interlocked.Add(ref revision, 1);
      Kind = kind;
      Info = info;
      Data = data;
    }
  }
}
