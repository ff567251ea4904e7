namespace Solvelin.Ace.UI
{
 using System;
 using System.ComponentModel;
 using System.Drawing.Design;
 using System.Drawing.Drawing2D;
 using System.Reflection;
 using System.IO;
 using System.Web;
 using System.Xml;
 using System.Xml.Serialization;
 using System.Xml.XmlConfiguration;
 using System.Windows;
 using System.Windows.Controls;
 using Microsoft.Win32;
 using System.Windows.Threading;
 using System.Windows.Input;
 using System.Windows.Forms;
 using System.Drawing.Imaging;
 using System.Net;
 using System.Net.Sockets;

 using Solvelin.Ace;
 using Lanralin.Core;

/// <summary>
/// Options properties of Ace application
/// </summary>
 [AceObjectImage("Solvelin.Ace.UI.Resources.tools.png;Ace")]
public class AceApplicationOptions : MziApplicationOptions
{

 public AceApplicationOptions()
 {
   m_UserId = String.Empty;
 }

 public String GetLocalIP()
 {
   String localIP = "0.0.0.0" ;
   IPHostEntry host;
   host = Dns.GetHostEntry(Dns.GetHostName());
   foreach (IPAddress ip in host.AddressList)
   {
     // Only InterNetwork addresses, that is IPv4, are accepted, so IPv6 entries earlier in the
     // list are skipped.
     if (ip.AddressFamily == AddressFamily.InterNetwork)
     {
       localIP = ip.ToString();
       return localIP; 
     }
   }
   return localIP;
 }  

 public override bool SavingFile {

   get { return base.SavingFile; }
   set { base.SavingFile = value; }

 }
 public bool IgnoreHelper { get; set; } 

 /// <summary>
 /// Defines if the splash logo is to be shown or not
 /// </summary>
 [GlobalizedCategory("Properties"),
 DefaultValue(true), AceObjectImage("2020.png"), Saveable,
 GlobalizedDisplayName("הראה מסך פתיחה")]
 public bool ShowLoader
 {

   get { return m_ShowSplash; }
   set
   {
    if (m_ShowSplash == value) return;
    m_ShowSplash = value;
    OnPropertyChanged();
   }


 }
 Boolean m_ShowSplash = true;

 /// <summary>
 /// Defines if extension can be loaded
 /// </summary>
 [Saveable,DefaultValue(false)]
 public Boolean AllowExtensions
 {
  get { return m_AllowExtensions; }
  set
  {
    if (m_AllowExtensions == value) return;

    m_AllowExtensions = value;
    OnPropertyChanged();
   }
   }

 Boolean m_AllowExtensions = false;

 /// <summary>
 /// This handler is raised only by the GridLines setter, with the property name and the new value.
 /// Other properties notify only through OnPropertyChanged.
 /// </summary>
 public PropertChangedEventHandler PropertyChangedWithInfo;

 void OnPropertyChangedWithInfo(String prop, object val)
 {
  if (null != PropertyChangedWithInfo) PropertyChangedWithInfo(this, new PropertyEventArgs(prop, val));
 }

 /// <summary>
 /// Defines if the application should prompt popup message
 /// </summary>
 [Saveable,
 GlobalizedDisplayName("הצג הודעות מתפרצות"), DefaultValue(true),
 GlobalizedCategory("Properties")]
 public Boolean ShowPopupMessages
 {
  get { return m_ShowPopupMessages ; }
  set
  {
    m_ShowPopupMessages = value;
    OnPropertyChanged();
   }
   }
 Boolean m_ShowPopupMessages = true ;

 /// <summary>
 /// Defines if the application should prompt popup message of inflation setting message
 /// </summary>
 [Saveable,
 GlobalizedDisplayName("הצג הודעת שינוי אינפלציה"), DefaultValue(true),
 GlobalizedCategory("Properties")]
 public Boolean ShowInfsetMessage 
 {
  get { return m_ShowInfsetMessage ; }
  set
  {
    m_ShowInfsetMessage = value;
    OnPropertyChanged();
   }
   }
 Boolean m_ShowInfsetMessage = true ;

 /// <summary>
 /// Defines if the application should prompt alert popup message
 /// </summary>
 [Saveable,
 GlobalizedDisplayName("הצג הודעות בלון"), DefaultValue(true),
 GlobalizedCategory("Properties")]
 public Boolean ShowDesktopAlerts
 {
  get { return m_ShowDesktopAlerts ; }
  set
  {
   if (m_ShowDesktopAlerts == value) return;
    m_ShowDesktopAlerts = value;
    OnPropertyChanged();
  }
   }
 Boolean m_ShowDesktopAlerts = true ;


 /// <summary>
 /// Defines if closing an item deletes items from memory or clears only its values
 /// This is based on a time based decision
 /// </summary>
 [Saveable,
 GlobalizedDisplayName("פינוי מקום חכם")
, GlobalizedCategory("Properties"), DefaultValue(true)]
 public Boolean SmartClearPlace
 {
  get { return m_SmartClearPlace ; }
  set
  {
   if (m_SmartClearPlace == value) return;
    m_SmartClearPlace = value;
    OnPropertyChanged();
  }
   }
 Boolean m_SmartClearPlace = true ;


 /// <summary>
 /// Defines if Excel Plugin AddIn should be auto-registered at startup
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("רישום תוסף אקסל בכל הפעלה"), DefaultValue(false)

 , Saveable]
 public Boolean ExcelAddinAutoRegister
 {
  get { return m_ExcelAddinAutoRegister ; }
  set
  {
    if (m_ExcelAddinAutoRegister == value) return;
    m_ExcelAddinAutoRegister = value;
    OnPropertyChanged();
   }
   }

 Boolean m_ExcelAddinAutoRegister = false;

 /// <summary>
 /// Defines if graph is kept with a fixed width bar or adapted to a changing window
 /// </summary>
 [GlobalizedDisplayName("שמר רוחב באר בגרף")
, GlobalizedCategory("Properties"), Saveable, DefaultValue(true)]
 public Boolean MaintainGraphBarWidth
 {
  get { return m_MaintainGraphBarWidth ; }
  set
  {
    if (m_MaintainGraphBarWidth == value) return;
    m_MaintainGraphBarWidth = value;
    if (null != MaintainGraphBarWidthChanged) MaintainGraphBarWidthChanged(this, EventArgs.Empty);
    OnPropertyChanged();
   }
   }
 Boolean m_MaintainGraphBarWidth = true;

 /// <summary>
 /// Defines if 4 prtr of SA needs to be supported - for multi market traders
 /// </summary>
 [Saveable, GlobalizedCategory("Properties"),
 DefaultValue(false)]
 public Boolean SupportSA4Qtrs
 {
  get { return m_SupportSA4Qtrs; }
  set
  {
    if (m_SupportSA4Qtrs == value) return;
    m_SupportSA4Qtrs = value;
    OnPropertyChanged();
   }
   }

 Boolean m_SupportSA4Qtrs = false;

 /// <summary>
 /// Defines alert's screen where to display
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("מסך להצגת התראות")
 , Saveable, DefaultValue(2)]
 public Int32 AlertsScreenId
 {
  get { return m_AlertsScreenId; }
  set
  {
    if (m_AlertsScreenId == value) return;
    // Screen ids are 1-based. A value outside 1 to the number of connected screens is ignored, not
    // clamped. When fewer screens are attached, the default of 2 can still be held even though it
    // is out of range.
    if (value < 1) return;
    // The screen count is read at the moment the value is set. A value loaded from the file while
    // a monitor is disconnected is dropped and the previous value is kept.
    if (value > Screen.AllScreens.Length) return;
    m_AlertsScreenId = value;
    OnPropertyChanged();
   }
   }

 Int32 m_AlertsScreenId = 2;

 /// <summary>
 /// Defines Email address to which alerts are to be sent
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("כתובת להתראות דוא''ל"), Saveable, DefaultValue("")]
 public String EmailAlertsAddr
 {
  get { return m_EmailAlertsAddr; }
  set
  {
    if (m_EmailAlertsAddr == value) return;
    m_EmailAlertsAddr = value; 
    OnPropertyChanged();
   }
   }

 String m_EmailAlertsAddr = String.Empty;

 /// <summary>
 /// Defines how to show related items
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("אפשר לקשור ניירות")
 , Saveable, DefaultValue(RelatedItemsOptions.Ask)]
 public RelatedItemsOptions RelateItemsOptions
 {
  get { return m_RelatedItemsOptions; }
  set
  {
    if (m_RelatedItemsOptions == value) return;
    m_RelatedItemsOptions = value;
    OnPropertyChanged();
   }
 }

 RelatedItemsOptions m_RelatedItemsOptions = RelatedItemsOptions.Ask;

 /// <summary>
 /// Defines if details window sizes it-self based on its content automatically
 /// </summary>
 [GlobalizedCategory("Properties"), Saveable,
 GlobalizedDisplayName("חלון פרטים משנה גודל בחוכמה"), DefaultValue(true)]
 public Boolean SmartResizeDetailsWindow
 {
  get { return m_SmartResizeDetailsWindow; }
  set
  {
    if (m_SmartResizeDetailsWindow == value) return;
    m_SmartResizeDetailsWindow = value;
    OnPropertyChanged();
   }
   } 

 Boolean m_SmartResizeDetailsWindow = true;

 /// <summary>
 /// Defines if details window needs to be opened bridge to a grid
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("חלון פרטים מקושר לטבלה"), Saveable, DefaultValue(false)]
 public Boolean OpenDetailsWithBridge
 {
  get { return m_OpenDetailsWithBridge; }
  set
  {
    m_OpenDetailsWithBridge = value;
   }
  }

 Boolean m_OpenDetailsWithBridge = false;

 /// <summary>
 /// Defines if Details alike popup windows are to be closed when being hidden
 /// </summary>
 [GlobalizedDisplayName("סגור חלונות פרטים מוסתרים"), Saveable, DefaultValue(HiddenDetailsClose.DoNothing)]
 public HiddenDetailsClose DetailsClose
 {
  get { return m_DetailsClose; }
  set
  {
    if (m_DetailsClose == value) return;
    m_DetailsClose = value;
    OnPropertyChanged();
   }
   }

 public override Boolean CloseHiddenDetails {

  // This is derived from DetailsClose, so any mode other than DoNothing reads as true.
  get { return m_DetailsClose != HiddenDetailsClose.DoNothing; }
  set { 
    // Setting true always selects Close, even if DetailsClose held another non-DoNothing mode.
    // Going through DetailsClose keeps its change check and notification.
    DetailsClose = value ? HiddenDetailsClose.Close : HiddenDetailsClose.DoNothing;
  }
 }

 HiddenDetailsClose m_DetailsClose = HiddenDetailsClose.DoNothing;


 public event EventHandler SkinFileChanged;

 static String m_OldDefaultSkinFileName = "default.skin";
 static String m_DefaultSkinFileName = "2020.skin";

 /// <summary>
 /// Defines current name of skin file
 /// </summary>
 [DefaultValue("2020.skin"), Saveable]
 public String SkinFileName
 {
  get { return m_SkinFileName; }
  set
  {
    // A file saved with the former default skin name is mapped to the current default on load. For
    // example, "default.skin" becomes "2020.skin".
    if (value == m_OldDefaultSkinFileName) value = m_DefaultSkinFileName;

    if (m_SkinFileName == value) return;

    // SetSkinFileName is public and has no equality check, so calling it directly always raises
    // SkinFileChanged and the property change notification, even for the current name.
    SetSkinFileName(value);
   }
   }

 public void SetSkinFileName(String fileName)
 {
    m_SkinFileName = fileName;
    if (null != SkinFileChanged) SkinFileChanged(this, EventArgs.Empty);
    OnPropertyChanged();
 }

 String m_SkinFileName = m_DefaultSkinFileName ;

 /// <summary>
 /// Defines skin images root folder name. Usually matches one of the skin files,
 /// but if none is found it defaults to its region
 /// </summary>
 [Saveable, DefaultValue("רגיל")]
 public String SkinImagesName {
  get { return m_SkinImagesName; }
  set
  {
    if (m_SkinImagesName == value) return;

    m_SkinImagesName = value;
    // The images folder name raises the same SkinFileChanged event as the skin file name, so
    // handlers must not assume the file changed.
    if (null != SkinFileChanged) SkinFileChanged(this, EventArgs.Empty);
    OnPropertyChanged();
   }
   }

 String m_SkinImagesName = "רגיל" ;

 /// <summary>
 /// Defines current skin used
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("קובץ הסגנונות")]
 public String CurrentSkin {

  get
  {
   return AceSkinManager.Instance.CurrentSkin.Name;
  }
  set
  {
  // The comparison ignores case. Setting the current skin name in different casing does nothing.
  if (String.Compare(value, CurrentSkin, true) == 0) return;
   var str = Lanralin.AceFile.Instance.GetFile(null, "Skins", value + ".skin");
   // Only the file name part of the found path is stored. A name with no matching .skin file under
   // "Skins" leaves the skin unchanged without any error.
   if (str != null) SkinFileName = Path.GetFileName(str);
  }
 }

 /// <summary>
 /// Defines custom name of application type the program re-loaded the file with
 /// </summary>
 public String OldAppType
 {
  get; private set;
 }

 /// <summary>
 /// Defines if the application should pop a message for an error that occurs
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("הודעה בזמן שגיאה"), Saveable,
  DefaultValue(true)]
 public Boolean PopUpMessageOnError
 {
  get
  {
    return m_PopUpMessageOnError ;
  }
  set
  {
    if (m_PopUpMessageOnError == value) return;
    m_PopUpMessageOnError = value;
    OnPropertyChanged();
   }

  }

 Boolean m_PopUpMessageOnError = true;

 /// <summary>
 /// Defines options for received messages if/how to be displayed
 /// </summary>
 [AceObject, GlobalizedDisplayName("מרכז הודעות"),
 Saveable]
 public MessagesCenterOptions MessagesCenterOptions
 {
  get { return m_MessagesCenterOptions; }
  internal set
  {

    // Only a different instance counts as a change. Replacing the options with the same object
    // raises no notification, and changes made inside the object are not reported here. The same
    // applies to the other options objects below.
    if (object.ReferenceEquals(m_MessagesCenterOptions, value)) return;

    m_MessagesCenterOptions = value;
    OnPropertyChanged();
   }
   }

 MessagesCenterOptions m_MessagesCenterOptions = new MessagesCenterOptions() ;

 /// <summary>
 /// Defines the home page to which browser need to navigate
 /// </summary>
 [DefaultValue("http://www.tase.co.il"), Saveable,
 GlobalizedCategory("Properties"),
 GlobalizedDisplayName("דף הבית")]
 public String HomePage {
  get { return m_HomePage; }
  set { m_HomePage = value; }
 }

 String m_HomePage = "http://www.tase.co.il" ;

 /// <summary>
 /// Defines Email server options
 /// This is set by a registry value and a message sent by AliveWeb when needed
 /// </summary>
 [AceObject, Saveable, GlobalizedDisplayName("שרת דואר")]
 public MailServerOptions MailServerOptions
 {
  get { return m_MailServerOptions; }
  internal set
  {
   if (object.ReferenceEquals(m_MailServerOptions, value)) return;

   m_MailServerOptions = value;
   OnPropertyChanged();
  }
 }

 MailServerOptions m_MailServerOptions = new MailServerOptions();

 /// <summary>
 /// Defines logger options
 /// This is set by a registry value
 /// </summary>
 [Saveable, AceObject, GlobalizedDisplayName("כתיבה ללוג")]
 public AceLoggerOptions LoggerOptions
 {
  get { return m_LoggerOptions; }
  internal set
  {
   if (object.ReferenceEquals(m_LoggerOptions, value)) return;

   m_LoggerOptions = value;
   OnPropertyChanged();
  }
 }

 AceLoggerOptions m_LoggerOptions = new AceLoggerOptions();

 /// <summary>
 /// Defines options for control of panel properties - position, visibility etc..
 /// </summary>
 [AceObject, GlobalizedDisplayName("אפשרויות פאנל ריק")]
 public NewControlsPanel NewControlsPanel
 {
  // This comes from MziSplitterPanel, not from this object, and is not marked Saveable.
  get { return MziSplitterPanel.NewControlsPanel; }
 }

 /// <summary>
 /// Defines options of the Bull site
 /// </summary>
 [AceObject, GlobalizedDisplayName("אתר בול"), Saveable]
 public BullOptions Bull
 {
  get { return m_Bull; }
  internal set
  {
   if (object.ReferenceEquals(m_Bull, value)) return;

   m_Bull = value;
   OnPropertyChanged();
  }
 }
 BullOptions m_Bull = new BullOptions();

 public override string Caption { get { return "אפשרויות";  } }

 public event EventHandler HistGraphConnectionStringChanged;

 public event EventHandler MaintainGraphBarWidthChanged;


 /// <summary>
 /// Defines options for spread belt applications (e.g. Excel) - server connection options
 /// These are set by a registry value
 /// </summary>
 [GlobalizedDisplayName("אפשרויות גליון אלקטרוני"), Saveable, AceObject]
 public SpreadOptions SpreadOptions
 {
  get { return m_SpreadOptions; }
  internal set
  {
   if (object.ReferenceEquals(m_SpreadOptions, value)) return;

   m_SpreadOptions = value;
   OnPropertyChanged();
  }
 }

 SpreadOptions m_SpreadOptions = new SpreadOptions();

 /// <summary>
 /// Defines options for fast-order viewing
 /// </summary>
 [GlobalizedDisplayName("אפשרויות מסחר - פקודה מהירה"), Saveable, AceObject]
 public FastOrderOptions FastOrderOptions
 {
  get { return m_FastOrderOptions; }
  internal set
  {
   if (object.ReferenceEquals(m_FastOrderOptions, value)) return;

   m_FastOrderOptions = value;
   OnPropertyChanged();
  }
 }

 FastOrderOptions m_FastOrderOptions = new FastOrderOptions();

 /// <summary>
 /// Defines logic of linking accounts between details windows controls - name versus contents
 /// </summary>
 [GlobalizedDisplayName("קישור חשבונות")
, DefaultValue(LinkAccountsOptions.LinkToZone), GlobalizedCategory("Properties")
, Saveable]
 public LinkAccountsOptions LinkAccountsMode
 {
  get { return m_LinkAccountsMode; }
  set
  {
    if (m_LinkAccountsMode == value) return;
    m_LinkAccountsMode = value;
    OnPropertyChanged();
 }
  }

 LinkAccountsOptions m_LinkAccountsMode = LinkAccountsOptions.LinkToZone ;

 /// <summary>
 /// Defines the trading mode
 /// </summary>
 
 [Saveable,
 DefaultValue(TradingModeOptions.NoTrading),
 GlobalizedDisplayName("מסחר") , GlobalizedCategory("Properties")]
 public TradingModeOptions TradingMode
 {
  get { return m_TradingMode; }
  set
  {
    if (m_TradingMode == value) return;
    m_TradingMode = value;
    OnPropertyChanged();
   }
  }
 TradingModeOptions m_TradingMode = TradingModeOptions.NoTrading ;

 /// <summary>
 /// Defines time to keep highlighting of new data with
 /// </summary>
 [GlobalizedCategory("Properties"),
 Saveable, DefaultValue(5.0), GlobalizedDisplayName("זמן הבהוב עדכונים")]
 public Double HighlightTime
 {
  get { return m_HighlightTime; }
  set
  {
    if (m_HighlightTime == value) return;
    m_HighlightTime = value;
    OnPropertyChanged();
   }
   }
 Double m_HighlightTime = 5.0 ;

 /// <summary>
 /// Defines if frozen columns in grids need highlight
 /// This is only in case of a change since frozen columns highlight is useless
 /// </summary>
 [GlobalizedCategory("Properties"),
 Saveable, DefaultValue(true), GlobalizedDisplayName("ללא היבהובים בעמודות קפואות")]
 public Boolean NoHighlightForFrozenColumns
 {
  get { return m_NoHighlightForFrozenColumns; }
  set
  {
    m_NoHighlightForFrozenColumns = value;
  }
 }
 Boolean m_NoHighlightForFrozenColumns = true;

 /// <summary>
 /// Defines whether to show grid lines or not
 /// </summary>
 [GlobalizedCategory("Properties"),
 Saveable, DefaultValue(TresValues.Default),
 GlobalizedDisplayName("הצג קווי טבלה")]
 public TresValues GridLines
 {
  get { return m_GridLines; }
  set
  {
    if (m_GridLines == value) return;
    m_GridLines = value ;
    OnPropertyChanged();
    OnPropertyChangedWithInfo("GridLines", value);
   }

  }
 TresValues m_GridLines = TresValues.Default;

 public Boolean ShowGridLines()
 {
  switch (GridLines)
  {
   case TresValues.True:
    return true;
   case TresValues.False:
    return false;
   default:
                // With GridLines left at Default, lines are shown only when the skin file name
                // contains "ישן". An empty or null name means no lines.
                String skinFile = SkinFileName;
                if (String.IsNullOrEmpty(skinFile)) return false;
                return (skinFile.IndexOf("ישן") >= 0);
  }
 }

 /// <summary>
 /// Defines if count of item's updating color needs to be something between 0 and 12, and (3 is default)
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("מספר הבהובים בחיפוש נייר"), Saveable, DefaultValue(3)]
 public Int32 SearchItemFlashCount
 {
  get { return m_SearchItemFlashCount; }
  set
  {
    // Values outside 0 to 12 are ignored rather than clamped. For example, 15 leaves the previous
    // count in place.
    if (value < 0) return;
    if (value > 12) return;
    m_SearchItemFlashCount = value;
   }
 }
 Int32 m_SearchItemFlashCount  = 3;

 /// <summary>
 /// Defines timespan at which all items are to be destroyed and re-created
 /// </summary>
 [Saveable]
 public TimeSpan RestartTime
 {
  get { return m_RestartTime; }
  set
  {
    if (m_RestartTime == value) return;
    TimeSpan val = value;
    var max = new TimeSpan(23, 59, 0);
    // A negative time falls back to the 5:00 default, while a time past 23:59 is clamped to 23:59.
    // For example, 25:00 becomes 23:59 and -1:00 becomes 5:00.
    if (value.TotalMinutes < 0) val = new TimeSpan(5, 0, 0);
    else if (value.TotalMinutes > max.TotalMinutes) val = max;
    m_RestartTime = val;
    OnPropertyChanged();
   }
   }
 TimeSpan m_RestartTime = new TimeSpan(5, 0, 0); // 5am

 /// <summary>
 /// Defines a url for local (workstation) core
 /// </summary>
 [DefaultValue(""), Saveable]
 public String LocalCoreUrl
 {
  get { return m_LocalCoreUrl; }
  set { m_LocalCoreUrl = value; }
 }
 String m_LocalCoreUrl = "";


 /// <summary>
 /// Defines if Check-In and Check-Out commands are to be performed in a remote PC only or client only
 /// </summary>
 [DefaultValue(false), Saveable]
 public Boolean RemoteCoreOnly
 {
  get { return m_RemoteCoreOnly; }
  set { m_RemoteCoreOnly = value; }
 }
 Boolean m_RemoteCoreOnly = false;


 /// <summary>
 /// Defines a url for remote core that is intended to supply maual credentials
 /// </summary>
 [DefaultValue(""), Saveable]
 public String RemoteCoreUrl
 {
  get { return m_RemoteCoreUrl; }
  set { m_RemoteCoreUrl = value; }
 }
 String m_RemoteCoreUrl = "";

 /// <summary>
 /// Defines a description for remote core
 /// This is a string that should be displayed in core's connect client's core list item along with the "url"
 /// </summary>
 [DefaultValue(""), Saveable]
 public String RemoteCoreDescription
 {
  get { return m_RemoteCoreDescription; }
  set { m_RemoteCoreDescription = value; }
 }
 String m_RemoteCoreDescription = "";

 /// <summary>
 /// Defines a url of the IIS server
 /// </summary>
 [Saveable, DefaultValue("")]
 public String IISUrl
 {
  get {
   return m_IISUrl;
  }
  set { m_IISUrl = value; }
 }
 String m_IISUrl = "";

 /// <summary>
 /// Defines if this core is an internet core with lots of clients - will not bring the most recent value for an item
 /// </summary>
 [Saveable,DefaultValue(false)]
 public Boolean IsInternetCore
 {
  get { return m_IsInternetCore; }
  set { m_IsInternetCore = value; }
 }
 Boolean m_IsInternetCore = false;

 /// <summary>
 /// Defines the user id to perform core initialization
 /// This is set by a registry value
 /// </summary>
 [Saveable]
 public String UserId {
   get
   {
     // The placeholder "$user" is replaced by the Windows user name on first read. The replacement
     // is stored, so later saves write the real name instead of the placeholder.
     if (m_UserId == "$user") m_UserId = Environment.UserName;
     return m_UserId;
   }
   set
   {
     m_UserId = value;
   }
 }
 String m_UserId;

 /// <summary>
 /// Defines the last password used to login
 /// This is set by a registry value
 /// </summary>
 [Saveable]
 public String Password
 {
   get
   {
     return m_Password;
   }
   set { m_Password = value; }
 }
 String m_Password = String.Empty;


 /// <summary>
 /// Defines the data update interval of a local core - system's update frequency
 /// </summary>
 [DefaultValue(200), Saveable]
 public Int32 LocalDataUpdateInterval
 {
  get
  {
   return m_LocalDataUpdateInterval; 
  }
  // The interval has a floor of 50, so any lower or negative value becomes 50. For example, 10
  // becomes 50 and 200 stays 200. The same floor applies to the remote and internet intervals.
  set { m_LocalDataUpdateInterval = Math.Max(50, value); }
 }
 Int32 m_LocalDataUpdateInterval = 200;

 /// <summary>
 /// Defines the data update interval of a remote core (workstation not moving)
 /// </summary>
 [DefaultValue(350), Saveable]
 public Int32 RemoteDataUpdateInterval
 {
  get { return m_RemoteDataUpdateInterval;  }
  set { m_RemoteDataUpdateInterval = Math.Max(50, value); }
 }
 Int32 m_RemoteDataUpdateInterval = 350;

 /// <summary>
 /// Defines the data update interval of an internet core - website would like to load quickly
 /// </summary>
 [DefaultValue(500), Saveable]
 public Int32 InternetDataUpdateInterval
 {
  get { return m_InternetDataUpdateInterval;  }
  set { m_InternetDataUpdateInterval = Math.Max(50, value); }
 }
 Int32 m_InternetDataUpdateInterval = 500;

 /// <summary>
 /// Defines the kind of web proxy
 /// This is set by a registry value
 /// </summary>
 [Saveable]
 public String WebProxyMode
 {
  get; set;
 }

 /// <summary>
 /// Defines HTML page to be used for Details
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for details")]
 public String HtmlDetailsPageNew
 {
  get { return m_HtmlDetailsPage; }
  set
  {
    if (m_HtmlDetailsPage == value) return;
    m_HtmlDetailsPage = value;
    OnPropertyChanged();
   }

  }

 String m_HtmlDetailsPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for Leket General
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for LeketGeneral")]
 public String LeketGeneralPageNew
 {
  get { return m_LeketGeneralPage; }
  set
  {
    if (m_LeketGeneralPage == value) return;
    m_LeketGeneralPage = value;
    OnPropertyChanged();
  }
  }

 String m_LeketGeneralPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for MishLeket
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for LeketBalance")]
 public String LeketBalancePageNew
 {
  get { return m_LeketBalancePage; }
  set
  {
    if (m_LeketBalancePage == value) return;
    m_LeketBalancePage = value;
    OnPropertyChanged();
  }
  }

 String m_LeketBalancePage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for Holders
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for LeketHolder")]
 public String LeketHolderPageNew
 {
  get { return m_LeketHolderPage; }
  set
  {
    if (m_LeketHolderPage == value) return;
    m_LeketHolderPage = value;
    OnPropertyChanged();
 }
  }

 String m_LeketHolderPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for historic data
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for HistoricData")]
 public String HistoricDataPageNew
 {
  get { return m_HistoricDataPage; }
  set
  {
    if (m_HistoricDataPage == value) return;
    m_HistoricDataPage = value;
    OnPropertyChanged();
   }
   }

 String m_HistoricDataPage = "app.ace.details.htm";

/// <summary>
 /// Defines page to be used for heatmap chart
 /// </summary>
[Saveable,DefaultValue("app.ace.heatmapchart.htm"), GlobalizedDisplayName("HTML page for HistoricData")]
 public String HeatmapChartPage
 {
  get { return m_HeatmapChartPage; }
  set
  {
    if (m_HeatmapChartPage == value) return;
    m_HeatmapChartPage = value;
    OnPropertyChanged();
   }
   }
 String m_HeatmapChartPage = "app.ace.heatmapchart.htm";

 /// <summary>
 /// Defines page to be used for yield curve
 /// </summary>
 [Saveable,DefaultValue("app.ace.yieldcurve.htm"), GlobalizedDisplayName("HTML page for Nelson-Siegel Yield Curve")]
 public String YieldCurvePage
 {
  get { return m_YieldCurvePage; }
  set
  {
    if (m_YieldCurvePage == value) return;
    m_YieldCurvePage = value;
    OnPropertyChanged();
   }
   }

 String m_YieldCurvePage = "app.ace.yieldcurve.htm";

 /// <summary>
 /// Defines HTML page to be used for FundGeneral
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for FundGeneral")]
 public String FundGeneralPageNew
 {
  get { return m_FundGeneralPage; }
  set
  {
    if (m_FundGeneralPage == value) return;
    m_FundGeneralPage = value;
    OnPropertyChanged();
  }
  }

 String m_FundGeneralPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for FundComposition
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for FundComposition")]
 public String FundCompositionPageNew
 {
  get { return m_FundCompositionPage; }
  set
  {
    if (m_FundCompositionPage == value) return;
    m_FundCompositionPage = value;
    OnPropertyChanged();
  }
  }

 String m_FundCompositionPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for FundDisclosure
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for FundDisclosure")]
 public String FundDisclosurePageNew
 {
  get { return m_FundDisclosurePage; }
  set
  {
    if (m_FundDisclosurePage == value) return;
    m_FundDisclosurePage = value;
    OnPropertyChanged();
   }
   }

 String m_FundDisclosurePage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for AssetFunds
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for AssetFunds")]
 public String AssetFundsPageNew
 {
  get { return m_AssetFundsPage; }
  set
  {
    if (m_AssetFundsPage == value) return;
    m_AssetFundsPage = value;
    OnPropertyChanged();
  }
  }

 String m_AssetFundsPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for AssetFundsManagers
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for AssetFundsManagers")]
 public String AssetFundsManagersPageNew
 {
  get { return m_AssetFundsManagersPage; }
  set
  {
    if (m_AssetFundsManagersPage == value) return;
    m_AssetFundsManagersPage = value;
    OnPropertyChanged();
  }
  }

 String m_AssetFundsManagersPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for provident fund composition
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for FundComposition")]
 public String ProvidentFundCompositionPageNew
 {
  get { return m_ProvidentFundCompositionPage; }
  set
  {
    if (m_ProvidentFundCompositionPage == value) return;
    m_ProvidentFundCompositionPage = value;
    OnPropertyChanged();
  }
  }
 String m_ProvidentFundCompositionPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for provident funds assets
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for AssetFunds")]
 public String AssetProvidentFundsPageNew
 {
  get { return m_AssetProvidentFundsPage; }
  set
  {
    if (m_AssetProvidentFundsPage == value) return;
    m_AssetProvidentFundsPage = value;
    OnPropertyChanged();
  }
  }

 String m_AssetProvidentFundsPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for provident funds managers
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for AssetFundsManagers")]
 public String AssetProvidentFundsManagersPageNew
 {
  get { return m_AssetProvidentFundsManagersPage; }
  set
  {
    if (m_AssetProvidentFundsManagersPage == value) return;
    m_AssetProvidentFundsManagersPage = value;
    OnPropertyChanged();
  }
  }

 String m_AssetProvidentFundsManagersPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for AccountStatus
 /// </summary>
 [DefaultValue("app.ace.details.htm"), Saveable,
 GlobalizedDisplayName("HTML page for Account Status")]
 public String AccountStatusPage
 {
  get { return m_AccountStatusPage; }
  set
  {
    if (m_AccountStatusPage == value) return;
    m_AccountStatusPage = value;
    OnPropertyChanged();
   }
  }

 String m_AccountStatusPage = "app.ace.details.htm";

 /// <summary>
 /// Defines HTML page to be used for Greeks
 /// </summary>
 [Saveable, GlobalizedDisplayName("HTML page for Greeks"),
 DefaultValue("app.ace.greeks.htm")]
 public String GreeksPage
 {
  get { return m_GreeksPage; }
  set
  {
    if (m_GreeksPage == value) return;
    m_GreeksPage = value;
    OnPropertyChanged();
   }
   }

 String m_GreeksPage = "app.ace.greeks.htm";

 /// <summary>
 /// Defines HTML page to be used for Hodek
 /// </summary>
 [DefaultValue("hodek.htm"), Saveable,
 GlobalizedDisplayName("HTML page for Hodek")]
 public String HodekPage
 {
  get { return m_HodekPage; }
  set
  {
    if (m_HodekPage == value) return;
    m_HodekPage = value;
    OnPropertyChanged();
   }
   }

 String m_HodekPage = "hodek.htm";

 /// <summary>
 /// Defines HTML page to be used for SensitivityChart
 /// </summary>
 [DefaultValue("sensitivityChart.htm"), Saveable,
 GlobalizedDisplayName("HTML page for Sensivity Chart of portfolio")]
 public String SensivityChart
 {
  get { return m_SensivityChart; }
  set
  {
    if (m_SensivityChart == value) return;
    m_SensivityChart = value;
    OnPropertyChanged();
   }
   }

 String m_SensivityChart = "sensitivityChart.htm";

 /// <summary>
 /// Defines HTML page to be used for Inflation setting
 /// </summary>
 [DefaultValue("setinflation.html"), Saveable]
 public String InfSetPage
 {
  get { return m_InfSetPage; }
  set
  {
    if (m_InfSetPage == value) return;
    m_InfSetPage = value;
    OnPropertyChanged();
   }
   }

 String m_InfSetPage = "setinflation.html";

 /// <summary>
 /// Defines HTML page to be used for TaaliaBERA
 /// </summary>
 [Saveable, DefaultValue("JackGrid.html")]
 public String JackGrid
 {
  get { return m_JackGridPage; }
  set
  {
    if (m_JackGridPage == value) return;
    m_JackGridPage = value;
    OnPropertyChanged();
   }
   }

 String m_JackGridPage = "JackGrid.html";

 /// <summary>
 /// Defines HTML page to be used for ProtectionFieldsChart
 /// </summary>
 [DefaultValue("FieldsChart.html"), Saveable]
 public String FieldsChart
 {
  get { return m_FieldsChartdPage; }
  set
  {
    if (m_FieldsChartdPage == value) return;
    m_FieldsChartdPage = value;
    OnPropertyChanged();
   }
   }

 String m_FieldsChartdPage = "FieldsChart.html";

 /// <summary>
 /// Defines HTML page to be used for Chat
 /// </summary>
 [Saveable, DefaultValue("app.ace.chat.htm")]
 public String ChatControlPage
 {
  get { return m_ChatControlPage; }
  set { m_ChatControlPage = value; }
 }
 String m_ChatControlPage = "app.ace.chat.htm";

 /// <summary>
 /// Defines HTML page to be used for InfSettControl
 /// </summary>
 [Saveable, DefaultValue("app.ace.infset.htm")]
 public String InfSetControlPage
 {
  get { return m_InfSettControlPage; }
  set { m_InfSettControlPage = value; }
 }
 String m_InfSettControlPage = "app.ace.infset.htm";

 /// <summary>
 /// Defines HTML page to be used for PropsControl
 /// </summary>
 public String PropsControl
 {
  get { return m_PropsControl; }
  set { m_PropsControl = value; }
 }
 String m_PropsControl = "app.ace.ctrprops.htm";

 /// <summary>
 /// Defines HTML page to be used for OrdersPage
 /// </summary>
 [Saveable, DefaultValue("TorenOrdersGrid.html")]
 public String OrdersPage
 {
  get { return m_OrdersPage; }
  set
  {
    if (m_OrdersPage == value) return;
    m_OrdersPage = value;
    OnPropertyChanged();
   }
   }

 String m_OrdersPage = "TorenOrdersGrid.html";

 /// <summary>
 /// Defines HTML page to be used for TradesPage
 /// </summary>
 [Saveable, DefaultValue("TorenTradesGrid.html")]
 public String TradesPage
 {
  get { return m_TradesPage; }
  set
  {
    if (m_TradesPage == value) return;
    m_TradesPage = value;
    OnPropertyChanged();
   }
   }

 String m_TradesPage = "TorenTradesGrid.html";

 /// <summary>
 /// Defines HTML page for TorenOrder
 /// </summary>
 [DefaultValue("app.ace.torenorder.htm"), Saveable]
 public String TorenOrderPageNew
 {
  get { return m_TorenOrderPage; }
  set
  {
   if (m_TorenOrderPage == value) return;
   m_TorenOrderPage = value;
   OnPropertyChanged();
  }
 }
 String m_TorenOrderPage = "app.ace.torenorder.htm";


 public String DefaultItem
 {
  get { return m_DefaultItem; }
 }
 /// <summary>
 /// This value has no setter and is not marked Saveable, so it always stays at its initial value.
 /// </summary>
 String m_DefaultItem = "662577";

 /// <summary>
 /// Defines default account of Ace
 /// </summary>
 [Saveable, GlobalizedDisplayName("Default Account")]
 public String DefaultAccount
 {
  get { return m_DefaultAccount; }
  set
  {
    if (m_DefaultAccount == value) return;
    m_DefaultAccount = value;
    OnPropertyChanged();
   }
   }

 String m_DefaultAccount = null;

 /// <summary>
 /// Defines if errors are to be displayed
 /// </summary>
 [Saveable,
 GlobalizedCategory("Properties"),
 DefaultValue(false),
 GlobalizedDisplayName("הצג שגיאות")]
 public Boolean DisplayErrors
 {
  get
  {
    return m_DisplayErrors ;
  }
  set
  {
    m_DisplayErrors  = value;
   }

  }

 Boolean m_DisplayErrors = false;

 /// <summary>
 /// Defines which kind of html browser to use
 /// </summary>
 [Saveable, DefaultValue(BrowserOptions.Automatic), GlobalizedDisplayName("HTML Browser Options") ]
 public BrowserOptions BrowserOptions
 {
  get { return m_BrowserOptions; }
  set { m_BrowserOptions = value ; }
 }
 BrowserOptions m_BrowserOptions = BrowserOptions.Automatic;


 /// <summary>
 /// Defines extra spacing of grid rows
 /// </summary>
 [Saveable, GlobalizedDisplayName("Grid Rows Extra Spacing"), DefaultValue(1)]
 public Int32 GridRowsSpacing
 {
  get { return m_GridRowsSpacing; }
  set
  {
    if (m_GridRowsSpacing == value) return;
    // Spacing below 1 is ignored, so 1 is the minimum.
    if (value < 1) return;
    m_GridRowsSpacing = value ;
    OnPropertyChanged();
   }

  }
 Int32 m_GridRowsSpacing = 1;

 /// <summary>
 /// Defines F1 Url to be shown in Help menu
 /// </summary>
 [DefaultValue("http://help.example/help/index.htm"), Saveable,
 GlobalizedDisplayName("F1 Url")]
 public String HelpUrl
 {
  get { return m_HelpUrl; }
  set { m_HelpUrl = value; }
 }
 String m_HelpUrl = "http://help.example/help/index.htm";

 /// <summary>
 /// Defines if windows keys are to be hooked
 /// </summary>
 [DefaultValue(true), Saveable,
 GlobalizedDisplayName("Hook Windows Keyboard")]
 public Boolean HookKeys
 {
  get { return m_HookKeys; }
  set { m_HookKeys = value; }
 }
 Boolean m_HookKeys = true;

 /// <summary>
 /// Defines sign-in token duration - to save time
 /// There is an option to let each core decide this duration.
 /// And this is being perform when this value is equal to the core default value - 5 minutes
 /// </summary>
 public TimeSpan TokenDuration
 {
  get { return m_TokenDuration; }
  set
  {
    if (m_TokenDuration == value) return;
    // Durations under 5 seconds are ignored and the previous value is kept. For example, 3s leaves
    // 5 minutes in place.
    if (value.TotalSeconds < 5.0) return; // at least 5s duration
    m_TokenDuration = value;
    OnPropertyChanged();
   }
   }
 TimeSpan m_TokenDuration = new TimeSpan(0, 5, 0);

 /// <summary>
 /// Defines bond yield types to be shown in details data
 /// </summary>
 [DefaultValue("bruto spread neto"), Saveable,
 GlobalizedDisplayName("סוגי תשואות אגח בפרטי נייר")]
 public String BondDetailsYieldTypes
 {
  get { return m_BondDetailsYieldTypes; }
  set
  {
    if (m_BondDetailsYieldTypes == value) return;
    // Null or empty input is ignored, so the property never becomes empty.
    if (String.IsNullOrEmpty(value)) return;
    m_BondDetailsYieldTypes = value ;
    OnPropertyChanged();
   }
   }
 String m_BondDetailsYieldTypes = "bruto spread neto";

 /// <summary>
 /// Defines if whole selected column is to be underlined
 /// </summary>
 [GlobalizedCategory("Properties"),
 GlobalizedDisplayName("סמן את כל העמודה הנבחרת"), Saveable, DefaultValue(true)]
 public Boolean StyleSelectedColumn
 {
  get { return m_StyleSelectedColumn; }
  set
  {
    if (m_StyleSelectedColumn == value) return;
    m_StyleSelectedColumn = value;
    OnPropertyChanged();
   }
   }
 Boolean m_StyleSelectedColumn = true;

 /// <summary>
 /// Defines if print first need to show print dialog
 /// </summary>
 [Saveable, DefaultValue(false)]
 public Boolean UsePrintDialog
 {
  get { return m_UsePrintDialog; }
  set
  {
    if (m_UsePrintDialog == value) return;
    m_UsePrintDialog = value ;
    OnPropertyChanged();
   }

  }
 Boolean m_UsePrintDialog = false;

 /// <summary>
 /// Defines if print prints in black/white
 /// </summary>
 [Saveable, DefaultValue(true)]
 public Boolean PrintInBW
 {
  get { return m_PrintInBW; }
  set
  {
    if (m_PrintInBW == value) return;
    m_PrintInBW = value ;
    OnPropertyChanged();
   }

  }
 Boolean m_PrintInBW = true;

 /// <summary>
 /// Defines auto-save options
 /// </summary>
 [AceObject, GlobalizedDisplayName("אפשרויות שמירה אוטומטית"), Saveable]
 public AutoSaveOptions AutoSaveOptions
 {
  get { return m_AutoSaveOptions; }
  set
  {
   m_AutoSaveOptions = value;
  }
  }
 AutoSaveOptions m_AutoSaveOptions = new AutoSaveOptions();

 /// <summary>
 /// Defines search options such as AutoSearch, AutoAppend to start page
 /// </summary>
 [AceObject, GlobalizedDisplayName("אפשרויות חיפוש"), Saveable]
 public AceSearchOptions SearchOptions
 {
  get { return m_SearchOptions; }
  set
  {

   m_SearchOptions = value;
  }
 }
 AceSearchOptions m_SearchOptions = new AceSearchOptions();

 /// <summary>
 /// Defines options for file cleanup of items that have long getting in use
 /// </summary>
 [AceObject, GlobalizedDisplayName("אפשרויות מחיקת קבצים ישנים"), Saveable]
 public AceFileCleanupOptions FileCleanupOptions
 {
  get { return m_FileCleanupOptions; }
  set
  {

   m_FileCleanupOptions = value;
  }
 }
 AceFileCleanupOptions m_FileCleanupOptions = new AceFileCleanupOptions();

 /// <summary>
 /// Defines if provident funds are supported
 /// </summary>
 [Saveable, DefaultValue(true)]
 public Boolean ProvidentFunds
 {
   get
   {
     return m_ProvidentFunds;
   }
   set { m_ProvidentFunds = value; }
 }
 Boolean m_ProvidentFunds = true;

 /// <summary>
 /// Defines name of the file to contain the session's options
 /// </summary>
 String m_OptionsFileName = "options.ace";

 /// <summary>
 /// Defines last known content that is saved
 /// As the string itself had to be loaded many time... I noticed the flickering
 /// we save the whole thing once, where we are saving it, and every time we're trying to save it we check this;
 /// </summary>
 String m_LastSavedContent = "";

 /// <summary>
 /// Writes the options and the most recently used securities to the options file. Returns true
 /// without writing when a save is already running or when the XML equals the last content written.
 /// Returns false only when the file write fails. Exceptions are rethrown after SavingFile is
 /// reset.
 /// </summary>
 public Boolean SaveOptions()
 {
  // This is a re-entrancy guard. A save that starts while another is running reports success and
  // does nothing, so the caller cannot tell that nothing was written by this call.
  if (SavingFile) return true;

  // This flag is reset in the finally block on every path. LoadOptions also checks it and throws
  // while it is set, so a load cannot run in the middle of a save.
  SavingFile = true;
  try
  {

   // The last account used is copied into DefaultAccount before the XML is built. The saved file
   // therefore carries it, and the property change notification fires if the value differs.
   if (AceBase.LastAccountUsed != null)
    DefaultAccount = AceBase.LastAccountUsed;

   XmlDocument doc = new XmlDocument();
   
   XmlElement rootE = GetXmlElement(doc) ;
   XmlElement lastActiveItemsE = doc.CreateElement("LastActiveItems");
   // Each entry is keyed by item type. At most one recent security per type is written, since load
   // assigns by type and a later entry of the same type overwrites an earlier one.
   foreach (var kvp in AceBase.m_LastActiveItems)
   {
     XmlElement itemE = doc.CreateElement("Item");
     itemE.SetAttribute("Type",kvp.Key.ToString() );
     itemE.SetAttribute("Symbol", kvp.Value.Item1.Symbol);
     // The time is written with a two-digit year and no time zone, for example 07-03-24 14:05:09.
     // LoadOptions reads it back with DateTimeParser.TryParseExact, and an entry whose time fails
     // to parse is dropped on load. The two formats must stay compatible.
     itemE.SetAttribute("Time", kvp.Value.Item2.ToString("dd-MM-yy HH:mm:ss"));
     lastActiveItemsE.AppendChild(itemE);
   }

   rootE.AppendChild(lastActiveItemsE);
    // The comparison uses the full root XML, including the recent items, so a change to either one
    // forces a write. The comparison runs before the root element is appended to the document, so
    // the document is never written when nothing changed.
    if (rootE.OuterXml == m_LastSavedContent) return true;

   // The cached content is updated before the write is attempted. If TryWriteUserXmlFile then
   // fails, a later call with unchanged content returns true without retrying the write.
   m_LastSavedContent = rootE.OuterXml;

   // The root element must be attached to the document before the write. Otherwise the document
   // would have no element to write.
   doc.AppendChild(rootE);
   if (false == Lanralin.AceFile.Instance.TryWriteUserXmlFile(
    null, doc, m_OptionsFileName, SaveOptionsBackups)) return false;
   return true;
  }
  catch
  {
   throw;
  }
  finally
  {
   SavingFile = false;
  }
 }

 /// <summary>
 /// Loads the options file into this object and refills the recent items table. Returns false and
 /// keeps the current values when the file is missing, cannot be read, or fails while its values
 /// are applied.
 /// </summary>
 public Boolean LoadOptions()
 {
  // Loading during a save would change values while they are being serialized, so this throws
  // instead of returning false.
  if (SavingFile) throw new Lanralin.AceException("Cant load options while saving them!");

  if (false == Lanralin.AceFile.Instance.FileExists(null, m_OptionsFileName))
  {
   Lanralin.Logger.WriteInfo("Missing options file. Using defaults");
   // A missing file is the normal case on first run. It is logged as info, not as an error, and
   // the in-code defaults stay in effect.
   return false;
  }

  XmlDocument doc = new XmlDocument();
  if (false == Lanralin.AceFile.Instance.TryReadUserXmlFile(null, doc, m_OptionsFileName))
  {
   Lanralin.Logger.WriteError("Failed to load XML options file {0}.", m_OptionsFileName);
   return false;
  }

  try
  {
   // Properties are applied before the recent items are read. If LoadFromElement throws, some
   // properties may already have changed, and the method returns false without restoring them.
   LoadFromElement(doc.DocumentElement);
   // The attribute is read after the element is loaded. GetAttribute returns an empty string when
   // the attribute is absent, so OldAppType is never null after a successful read.
   OldAppType = doc.DocumentElement.GetAttribute("ConfigAppType"); // "old" app type

   var actItemsNL = doc.DocumentElement.SelectNodes("LastActiveItems/Item");
   foreach (var nodeO in actItemsNL)
   {
     var x_itemE = nodeO as XmlElement;
     if (null == x_itemE) continue;

     ItemType type;
     // An unknown or misspelled type name skips only that entry, so files with a type that no
     // longer exists in ItemType still load.
     if (!Enum.TryParse(x_itemE.GetAttribute("Type"), out type)) continue;

     var symb = x_itemE.GetAttribute("Symbol");
     // An entry without a symbol is skipped so that no Item is built from an empty string.
     if (String.IsNullOrEmpty(symb)) continue;

     var item = new Item(symb);

     DateTime time;
     // An entry is stored only when its time parses. It replaces any entry of the same type,
     // whether that entry was already in memory or came earlier in the file.
     if (Lanralin.DateTimeParser.TryParseExact(x_itemE.GetAttribute("Time"), out time))
       AceBase.m_LastActiveItems[type] = Tuple.Create(item, time);
   }
  }
  catch (Exception ex)
  {
   // Any failure while applying the file is logged with its message and reported as false. An
   // exception never leaves this method.
   Lanralin.Logger.WriteException(ex, String.Format(
    "Failed to load XML options file {0}. {1}. Using defaults.", m_OptionsFileName, ex.Message));
   return false;
  }
  return true;
 }
}
}
