// The page side of the workstation's browser controls. The host calls OnAceMessage(msg) with
// {revision, message, info, data}; the page answers with notify(text).
var ace = { on: {}, templates: {}, columns: [], rows: {} };

function notify(text) {
  text = String(text);
  if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(text);
  else if (window.external && 'notify' in window.external) window.external.notify(text);
}

function aceParse(data) {
  if (typeof data !== 'string') return data;
  var s = data.replace(/^\s+|\s+$/g, '');
  if (s === '') return {};
  if (s.charAt(0) !== '{' && s.charAt(0) !== '[' && s.charAt(0) !== '"') s = '{' + s + '}';
  try { return JSON.parse(s); } catch (e) { }
  // The host writes JavaScript literals (a format's "\%"), which JSON refuses.
  try { return Function('return ' + s)(); } catch (e) { return data; }
}

function OnAceMessage(msg) {
  var data = msg.message === 'ppd.load' || msg.message === 'skin.load' ? msg.data : aceParse(msg.data);
  var h = ace.on[msg.message];
  if (h) h(data, msg.info);
}

ace.on['ppd.load'] = function (html, name) { ace.templates[name] = html; };
ace.on['skin.load'] = function (css) {
  var link = document.getElementById('skin');
  if (link) link.href = css;
};
ace.on['cluster.columns'] = function (d) { ace.columns = d.GetClusterColumnsResult || []; ace.rows = {}; };
ace.on['cluster.newdata'] = ace.on['cluster.updates'] = function (d) {
  var u = d.GetClusterUpdatesResult || d, cells = u.Cells || [];
  for (var i = 0; i < cells.length; i++) {
    var c = cells[i], row = ace.rows[c.Row] || (ace.rows[c.Row] = {});
    var col = ace.columns[c.Column - 1]; // column 0 is the row's item
    row[col ? col.Symbol : c.Column] = c.Value;
  }
  if (ace.show) ace.show(u);
};

function aceParam(name) {
  var m = new RegExp('[?&]' + name + '=([^&]*)').exec(location.search);
  return m ? decodeURIComponent(m[1]) : '';
}

window.onload = function () {
  var skin = aceParam('skin');
  if (skin) ace.on['skin.load'](skin);
  if (ace.init) ace.init();
  notify('ready');
};
