/*
 * Edits the properties of one AceRTControlBase through an HTML page shown in the inherited browser
 * control. The page sends its commands as notify URLs. The control answers queries by reflection,
 * serialising PropertyValueJs and PropertyInfoJs objects to JSON and sending them back with a
 * running message id. Before a property is first changed, its current value is recorded in
 * m_ChangedProperties, so Cancel, Reset and a non-ordinary close of the parent form can write the
 * recorded values back. The host must set ParentForm for Close and Cancel to close anything, and
 * OrdenaryClose tells the host whether the close went through those paths.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lanralin.Core;
using Lanralin.Core.Wizard;
using System.Reflection;
using Solvelin.Ace;
using Solvelin.AIEBrowser;
using Lanralin;
using System.ComponentModel;
using Solvelin.Ace.Util;


namespace Solvelin.Ace.UI
{
    [MziControl("PropertyControl", "PropertyControl", "__PropertyControl.png", MziControlUsage.AllProject, "PropertyControl")]
    [TypeConverter(typeof(MziControlTypeConverter))]
    public class PropertyControl : HtmlCtrlBase
    {
        private string m_TemplateName;
        private AceRTControlBase m_AceControl;
        /// <summary>
        /// Maps each property name to its value before the first change made through this editor;
        /// PerformUndo reads it but never clears it.
        /// </summary>
        private Dictionary<string, object> m_ChangedProperties =
            new Dictionary<string, object>();
        /// <summary>
        /// Static, so ids are unique across every PropertyControl in the process, not just within
        /// one instance.
        /// </summary>
        private static int m_MsgId;

        public PropertyControl(AceRTControlBase control, string propsTemplate)
            : base(AceBase.ApplicationOptions.PropsControl)
        {
            
            m_AceControl = control;
            m_TemplateName = propsTemplate;
            m_SupportAccount = false; // hack
            m_SupportItems = false;
            // Stays false until Close(true) or Cancel runs; the hosting dialog treats a close
            // while it is false as abandoned and reverts the edits.
            OrdenaryClose = false;
        }

        public Form ParentForm { get; set; }

        public bool OrdenaryClose { get; set; }

        protected override void DoItemNavigate(Item it)
        {
            if (m_AceControl == null)
                return;

            // The fallback chain ensures the base always navigates with a non-null item: the given
            // one, else the edited control's active item, else a placeholder named dummyitem.
            Item item = it ?? m_AceControl.GetActiveItem() ?? new Item("dummyitem");

            base.DoItemNavigate(item);
        }

        public void StartNavigate()
        {
            if (m_AceControl == null)
                return;

            // Unlike DoItemNavigate, this uses this control's own GetActiveItem rather than the
            // edited control's.
            Item item = GetActiveItem() ?? new Item("dummyitem");

            DoItemNavigate(item);
        }

        private void Send(string message, object data = null)
        {
            // Each outgoing message gets the next id, so the first three sends use "0", "1" and
            // "2".
            Send(message, (m_MsgId++).ToString(), data);
        }


        protected override void browser__HTMLNotify(aieBrowserEventArgs e)
        {
            Logger.WriteLine("browser__HTMLNotify: {0}", e.Url);
            // The three property commands carry their argument in parentheses, which is read back
            // through rx.D1; for example, getpropertyvalue(Width) queries the Width property.
            if (e.Url == "getpropertyvalue\\((.*)\\)".Rx(true))
            {
                var value = GetPropertyValueCmd(rx.D1);
                Send("ongetpropertyvalue", value);
            }
            else if (e.Url == "getpropertyinfo\\((.*)\\)".Rx(true))
            {
                var info = GetPropertyInfoCmd(rx.D1);
                Send("ongetpropertyinfo", info);
            }
            else if (e.Url == "setpropertyvalue\\((.*)\\)".Rx(true))
            {
                // Set requests get no reply to the page, and the result of the set is discarded.
                SetPropertyValueCmd(rx.D1);
            }
            else if (e.Url == "Close")
            {
                // The page's Close command is the second half of the two-step close started by
                // calling Close() without arguments.
                Close(true);
            }
            else if (e.Url == "Cancel")
            {
                Cancel();
            }
            else if (e.Url == "Reset")
            {
                Reset();
            }
            else if (e.Url == "Advance")
            {
                ShowAdvancePropertiesDialog();
            }
            else if (e.Url.StartsWith("log:"))
                Logger.WriteLine("JS {0}", e.Url);
            else
                base.browser__HTMLNotify(e);
        }

        public bool Close(bool Immediate=false)
        {
            // Without Immediate, the page is only told onclose and the call reports success; the
            // form stays open until the page replies with Close.
            if (!Immediate)
            {
                Send("onclose");
                return true;
            }
            else
            {
                // Set before closing so the host's FormClosing handler sees an ordinary close and
                // does not revert the edits.
                OrdenaryClose = true;
                var parentForm = ParentForm;
                // Returning false lets a caller that has no ParentForm close its own window
                // instead.
                if (parentForm == null)
                    return false;
                parentForm.Close();
                return true;
            }
        }

        public bool Cancel()
        {

            OrdenaryClose = true;
            // Reverts the edits without sending onreset, since the page is about to close.
            PerformUndo();
            var parentForm = ParentForm;
            if (parentForm == null)
                return false;            
            parentForm.Close();            
            return true;
            
        }

        public void Reset()
        {
            // Reverts the control and sends onreset so the page reloads its values; the form stays
            // open, and the recorded originals are kept for later resets.
            PerformUndo(true);
        }

        public void ShowAdvancePropertiesDialog()
        {
            MziGui.Application.ShowPropertiesForObject(m_AceControl);
            // Cancel then discards the edits made in this editor and closes the parent form.
            Cancel();
        }

        protected override void OnHtmlReady()
        {
            base.OnHtmlReady();
            // The template is sent only after the page reports that it is ready.
            TrySendTemplate(m_TemplateName);
        }

        #region Json objects

        /// <summary>
        /// Get value of property and generate respond string in a JSon format.
        /// </summary>
        /// <param name="prop">Property name</param>
        /// <returns>Respond string in a JSon format.</returns>
        private string GetPropertyValueCmd(string prop)
        {
            prop = prop.Trim();
            var val = GetPropertyValue(m_AceControl, prop);
            // A null value becomes an empty string; for example, a Width of 120 produces name
            // Width and val 120 in the JSON.
            string json = ToJson(new PropertyValueJs() 
            {
                name = prop,
                val = val != null ? val.ToString() : ""
            });
            return json;
        }

        /// <summary>
        /// Get info about property, including its AvailableValues if it is enum:
        /// Generate a string of value in a JSon format
        /// </summary>        
        /// <param name="prop">Property name</param>
        /// <returns>Respond string in a JSon format.</returns>
        private string GetPropertyInfoCmd(string prop)
        {
            prop = prop.Trim();

            var info = GetPropertyInfoJs(prop);
            // An unknown property name is answered with an empty JSON object rather than null.
            if (info == null)
                return "{}";
            string json = ToJson(info);
            return json;
        }

        /// <summary>
        /// Sets the property value for specific object</summary>
        /// <param name="prop">Property name and value separated by comma</param>
        /// <returns> true - if set new value for property</returns>
        private bool SetPropertyValueCmd(string prop)
        {
            // Only the first comma separates the name from the value. For example, "Text, a,b"
            // splits into three parts, and after rejoining and trimming gives name Text and value
            // a,b.
            string[] parts = prop.Split(',');
            string val = null;
            if (parts.Length < 2)
            {
                // A message with no comma changes nothing.
                return false;
            }
            else
            {
                prop = parts[0];
                if (parts.Length == 2)
                {
                    val = parts[1];
                }
                else // there could be comma char in value
                {
                    List<string> lVal = new List<string>(parts);
                    lVal.RemoveAt(0);
                    val = string.Join(",", lVal);
                }
            }
            prop = prop.Trim();
            val = val.Trim();
            return SetPropertyValueCmd(prop, val);
        }

        /// <summary>
        /// Sets the property value for specific object</summary>
        /// <param name="prop">Property name</param>
        /// <param name="val">Property value</param>
        /// <returns> true - if set new value for property</returns>
        private bool SetPropertyValueCmd(string prop, string val)
        {
            PropertyInfo propInfo = GetPropertyInfo(m_AceControl, prop);
            if (propInfo == null)
                return false;
            // Read-only properties are refused before any undo entry is recorded.
            if (!propInfo.CanWrite)
                return false;
            try
            {
                // Recorded before the set is attempted, so even a set that then fails leaves an
                // undo entry.
                AddToUndo(prop);

                // The branches below key on GetPropTypeName's labels, not on the runtime Type.
                string propType = GetPropTypeName(propInfo);
                DateTime dtVal;

                if (propType == "String")
                {
                    propInfo.SetValue(m_AceControl, val, null);
                }
                else if (propType == "DateTime" && DateTimeParser.TryParseExact(val, out dtVal))
                {
                    propInfo.SetValue(m_AceControl, dtVal, null);
                }
                else if (propType == "Object")
                {
                    // Object-typed properties go first through the control's own string setter
                    // and, if that declines, through Reflection.SetProperty.
                    if (!m_AceControl.SetStringProperty(prop, val))
                        return Reflection.SetProperty(m_AceControl, prop, val);
                    else
                        return true;

                }
                else
                {
                    // Reached by every other type name, including a DateTime whose text
                    // DateTimeParser rejects; the invariant-culture converter then gets its own
                    // try.
                    TypeConverter conv = TypeDescriptor.GetConverter(propInfo.PropertyType);

                    // Types whose converter cannot read strings are refused; enum, numeric,
                    // Boolean and Color converters accept invariant text such as True, 12 or Red.
                    if (conv== null || !conv.CanConvertFrom(typeof(string)))
                        return false;
                    propInfo.SetValue(m_AceControl, conv.ConvertFromInvariantString(val), null);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the set or the conversion is logged verbosely and reported as
                // false.
                Logger.WriteVerbose("{0}: Fail to set property value {1}={2}", ex.Message, prop, val ?? "null");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Gets the property value for specific object</summary>
        /// <param name="obj">Object for which to get the property</param>
        /// <param name="prop">Property name</param>
        /// <returns>Property value for the object.</returns>
        private object GetPropertyValue(object obj, string prop)
        {
            PropertyInfo propInfo = GetPropertyInfo(obj, prop);
            if (propInfo == null)
                return null;
            return propInfo.GetValue(obj, null);
        }

        /// <summary>
        /// Gets the property info for specific object
        /// </summary>
        private PropertyInfo GetPropertyInfo(object obj, string prop)
        {
            if (string.IsNullOrEmpty(prop))
                return null;
            // Non-public instance properties are also found, so the page can address any instance
            // property by its exact, case-sensitive name.
            PropertyInfo propInfo = obj.GetType().GetProperty(prop,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            return propInfo;
        }

        /// <summary>
        /// Gets the property type name
        /// </summary>
        private string GetPropTypeName(PropertyInfo propInfo)
        {
            if (propInfo == null)
                return null;
            Type pType = propInfo.PropertyType;
            string typeName = "";
            // Mapping examples: an enum gives Enum, a Font gives Object, string gives String, int
            // gives Int, bool gives Boolean, and Color, being a struct, gives Color.
            if (pType.IsEnum)
                typeName = "Enum";
            else if (pType.IsClass && pType.Name != "String")
                typeName = "Object";
            else
            {
                typeName = pType.Name;
                switch (typeName)
                {
                    case "Int32": typeName = "Int"; break;
                    case "Int64": typeName = "Long"; break;
                    case "Int16": typeName = "Short"; break;
                    default: break;
                }
            }
            return typeName;
        }

        /// <summary>
        /// Gets the property information for property that will be return as JSon format string.
        /// </summary>
        /// <param name="prop">Property name</param>
        /// <returns></returns>
        private PropertyInfoJs GetPropertyInfoJs(string prop)
        {
            PropertyInfo propInfo = GetPropertyInfo(m_AceControl, prop);
            if (propInfo == null)
                return null;

            var propertyInfo = new PropertyInfoJs();
            propertyInfo.name = propInfo.Name;
            propertyInfo.type = GetPropTypeName(propInfo);
            //---
            if (propInfo.PropertyType.IsEnum)
            {
                propertyInfo.AvailableValues = GetEnumValues(propInfo);
            }
            //---
            object propValObj = propInfo.GetValue(m_AceControl, null);
            // A null value leaves val null, and ToJson then omits it because null values are not
            // serialised.
            if (propValObj != null)
            {
                // Colours are sent in HTML form; for example, Color.Red gives Red, and an unnamed
                // orange built from 255,128,0 gives #FF8000.
                if (propertyInfo.type == "Color" && propValObj is System.Drawing.Color)
                {
                    propertyInfo.val = System.Drawing.ColorTranslator.ToHtml((System.Drawing.Color)propValObj);
                }
                else if (propertyInfo.type == "Object")
                {
                    string s = propValObj.ToString();
                    s += (rx)"\r|\n" / " ";
                    s += (rx)"\"" / "\\\"";
                    propertyInfo.val = s;
                }
                else
                    propertyInfo.val = propValObj.ToString();
            }
            //---
            return propertyInfo;
        }

        /// <summary>
        /// Gets the available values for property if its type is enum
        /// </summary>
        /// <param name="propInfo">Properety info</param>
        /// <returns>Available values for property of enum type or null otherwise.</returns>
        private string[] GetEnumValues(PropertyInfo propInfo)
        {
            if (propInfo == null || !propInfo.PropertyType.IsEnum)
                return null;
            
            Array values = Enum.GetValues(propInfo.PropertyType);
            List<string> vlist = new List<string>();

            foreach (object val in values)
            {
                // GetHebEnumValue falls back to the field name, so each entry is the name, an @
                // and display text; for example, a member Left with no attributes gives Left@Left.
                string s = val.ToString();
                string sHeb = GetHebEnumValue(val);
                if (!String.IsNullOrEmpty(sHeb))
                    s = s + "@" + sHeb;
                vlist.Add(s);                
            }
            return vlist.ToArray();
        }

        /// <summary>
        /// Looks up display text in this order: GlobalizedDescriptionAttribute, then
        /// EnumDisplayNameAttribute, then DescriptionAttribute, then the field name itself; the
        /// first match wins.
        /// </summary>
        public static String GetHebEnumValue(object value)
        {
            Type type = value.GetType();
            // The value must be a defined member, since Enum.GetName supplies the field name to
            // look up.
            System.Reflection.FieldInfo fi = type.GetField(Enum.GetName(type, value));

            object[] attr = fi.GetCustomAttributes(typeof(GlobalizedDescriptionAttribute), false);
            if (attr.GetLength(0) > 0)
            {
                
                DescriptionAttribute d = (DescriptionAttribute)attr[0];
                return d.Description;
            }

            attr = fi.GetCustomAttributes(typeof(EnumDisplayNameAttribute), false);
            if (attr.GetLength(0) > 0)
            {
                
                EnumDisplayNameAttribute eName = (EnumDisplayNameAttribute)attr[0];
                return eName.EnumDisplayName;
            }

            attr = fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attr.GetLength(0) > 0)
            {
                
                DescriptionAttribute d = (DescriptionAttribute)attr[0];
                return d.Description;
            }
            return fi.Name;
        }
        /// <summary>
        /// Converts an object to a JSon format string</summary>
        /// <param name="o">The object to be converted</param>
        /// <param name="save2File">Whether to save the object (it has meaning for params object only)</param>
        /// <returns>a JSon format string</returns>
        public static String ToJson(object o, bool save2File = false)
        {
            // Null-valued fields are dropped and fastJSON's extension metadata is left out, so the
            // page sees only plain fields.
            fastJSON.JSONParameters jsonPars = new fastJSON.JSONParameters();
            jsonPars.SerializeNullValues = false;
            jsonPars.UseExtensions = false;
            try
            {
                String res = fastJSON.JSON.Instance.ToJSON(o, jsonPars);
                /// Hack !!!
                if (!save2File)
                    res += (rx)"\\\\n" / "\\\\n";
                return res;
            }
            catch (Exception ex)
            {
                // Serialisation failures are logged and return null, which callers pass on as the
                // reply data.
                Logger.WriteException(ex, "ChatControl: Fail to parse JSon object");
                //---
                return null;
            }
        }

        #endregion


        #region Undo

        private void AddToUndo(string prop)
        {
            // Only the first change to each property is recorded, so repeated edits still undo
            // back to the value from before editing began.
            if (string.IsNullOrEmpty(prop) || m_ChangedProperties.ContainsKey(prop))
                return;
            object currVal = GetPropertyValue(m_AceControl, prop);
            // A null original is recorded as an empty string, and that is what PerformUndo writes
            // back.
            m_ChangedProperties[prop] = currVal ?? "";
        }

        public void PerformUndo(bool undoJs = false) // Undo changed made to control properties 
        {
            foreach (string prop in m_ChangedProperties.Keys)
            {
                PropertyInfo pi = GetPropertyInfo(m_AceControl, prop);
                // Properties that no longer resolve by name are skipped.
                if (pi == null)
                    continue;
                object val = m_ChangedProperties[prop];
                try
                {
                    // Writes the recorded object directly, without the string conversions used
                    // when setting a value.
                    pi.SetValue(m_AceControl, val, null);
                }
                catch(Exception ex)
                {
                    // A property that fails to restore is logged, and the loop continues with the
                    // rest.
                    Logger.WriteVerbose("{0}: Fail to perform undo prop = {1}", ex.Message, prop);
                }
            }
            // Only Reset asks for onreset so the page refreshes; Cancel skips it.
            if (undoJs)
                Send(@"onreset", "");
        }

        #endregion
    }

    /// <summary>
    /// JSON reply for getpropertyvalue; the field names become the JSON keys the page reads.
    /// </summary>
    public class PropertyValueJs
    {
        public string name;
        public string val;
    }

    /// <summary>
    /// JSON reply for getpropertyinfo; AvailableValues is filled only for enum properties and is
    /// omitted otherwise.
    /// </summary>
    public class PropertyInfoJs
    {
        public string name;
        public string val;
        public string type;
        public string[] AvailableValues;
    }

}
