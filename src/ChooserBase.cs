/*
 * Base for chooser controls that hand a picked value back to another control. A control registers
 * itself and its own context data through OriginatingControl, and a double-click handled through
 * HandleChooserDoubleClick passes both back with the chosen data. Deactivation clears the
 * registration, so a later pick goes nowhere until a control registers again.
 */
using System.Windows.Forms;
using Janus.Windows.GridEX;


namespace Solvelin.Ace.UI
{
   public class ChooserBase : AceRTControlBase
   {
      #region Fields

      protected IChoosableControl m_OriginatingControl;
      protected object m_OriginatingControlData;
      #endregion Fields

      public ChooserBase()
      {
      }

      /// <summary>
      /// Each call replaces the previous registration; the data is handed back unchanged as the
      /// context argument of SetChooserData.
      /// </summary>
      public virtual void OriginatingControl(IChoosableControl control, object data)
      {
         m_OriginatingControl = control;
         m_OriginatingControlData = data;
      }

      protected virtual void UnregisterControl()
      {
         m_OriginatingControl = null;
         m_OriginatingControlData = null;
      }

      /// <summary>
      /// Walks page, mesh, hot article and current view in turn, returning null at the first
      /// missing link.
      /// </summary>
      protected IMziControl GetHotArticleControl()
      {
         MziPage page = MziPage.GetPage(this);
         if(page == null)
            return null;

         if(page.MziMesh == null || page.MziMesh.HotArticle == null)
            return null;

         MziArticle hotArticle = page.MziMesh.HotArticle;
         if(hotArticle == null || hotArticle.CurrentControlView == null)
            return null;

         return hotArticle.CurrentControlView.MziControl;
      }

      protected virtual void HandleChooserDoubleClick(object data)
      {
         // Registration is absent if never set or already cleared by deactivation.
         if(m_OriginatingControl == null)
            return;
         m_OriginatingControl.SetChooserData(this, m_OriginatingControlData, data);

         // The panel hides only after delivery, and only when its AutoHide is set.
         DrawnPanel drawnPanel = DrawnPanel.GetDrawnPanel(this);
         if((drawnPanel != null) && drawnPanel.AutoHide)
            drawnPanel.Hide();
      }


      /// <summary>
      /// Clearing before the base call keeps a deactivated chooser from delivering to a stale
      /// control.
      /// </summary>
      protected override void OnControlDeactivated()
      {
         UnregisterControl();
         base.OnControlDeactivated();
      }

      public override string Caption
      {
         get
         {
            return string.Empty;
         }
      }
   }
}
