/*
 * Supplies the drag data for the selected control of the enclosing MziArticle, packaged as a
 * DragBridgeData. The constructor hands the ancestor control and the button itself to a
 * DragSourceHelperLT and subscribes to its BeforeStartDrag event. There, and on mouse enter to
 * show the hand cursor, CanDrag checks whether the selected control has a bridge attribute with
 * the BridgeInput flag. The article is found by walking up from the ancestor and is then cached; a
 * refused drag is cancelled and reported through DragCancelled.
 */
using System;
using System.Windows.Forms;

namespace Solvelin.Ace.UI
{
    using Lanralin;

    public class BridgeTitleButton : LTExButton
    {
        private MziArticle m_Article;
        private DragSourceHelperLT m_DragHelper;
        private Control m_Ancestor;

        public event EventHandler DragCancelled;

        public BridgeTitleButton(Control ancestor) : base("Bridge")
        {
            this.m_Ancestor = ancestor;
            this.m_DragHelper = new DragSourceHelperLT(ancestor, this);
            this.m_DragHelper.BeforeStartDrag += new DragSourceHelperEventHandler(DragHelper_BeforeStartDrag);
            this.MouseEnter += new EventHandler(BridgeTitleButton_MouseEnter);
        }

        void BridgeTitleButton_MouseEnter(object sender, EventArgs e)
        {
            if (this.CanDrag() == true)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Walks the Parent links upward starting from the ancestor's parent, so the ancestor
        /// itself is never tested; returns null when no MziArticle is above it.
        /// </summary>
        private MziArticle FindArticle()
        {
            Control p = this.m_Ancestor;
            if (p == null)
                return null;
            while (p.Parent != null)
            {
                p = p.Parent;
                if (p is MziArticle)
                    return p as MziArticle;
            }
            return null;
        }

        public MziArticle Article
        {
            get
            {
                // A null lookup is not cached, so each get searches again until an article is
                // found or one is set.
                if (this.m_Article == null)
                {
                    this.m_Article = this.FindArticle();
                }
                return this.m_Article;
            }
            set
            {
                this.m_Article = value;
            }
        }

        void DragHelper_BeforeStartDrag(object sender, DragSourceHelperEventArgs e)
        {
            if (this.CanDrag())
            {
                e.Data = new DragBridgeData(this.Article);
                e.AllowedEffects = DragDropEffects.All;
            }
            else
            {
                e.Cancel = true;
                if (this.DragCancelled != null)
                    this.DragCancelled(this, EventArgs.Empty);
            }
        }

        public bool CanDrag()
        {
            if (this.Article == null)
                return false;
            var mziA = this.Article.GetSelectedControl();
            if (mziA == null)
                return false;
            var attr = AceBridgeAttribute.GetAttribute(mziA as IMziControl);
            // Any Type value that includes the BridgeInput bit passes, even when combined with
            // other flags.
            return attr != null &&
                (attr.Type & AceBridgeAttribute.BridgeTypes.BridgeInput) != 0;
        }

        public override void Dispose()
        {
            this.m_DragHelper.BeforeStartDrag -= new DragSourceHelperEventHandler(DragHelper_BeforeStartDrag);
            this.m_Article = null;
            this.m_DragHelper = null;
            this.m_Ancestor = null;
            base.Dispose();
        }
    }
}
