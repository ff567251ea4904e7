/*
 * Carries an article, and the control it had selected at construction, as the payload of a bridge
 * drag; the article must not be null, and later selection changes are not reflected.
 */
namespace Solvelin.Ace.UI
{
    public class DragBridgeData
    {
        private MziArticle m_Article;
        private IMziControl m_MziControl;

        public DragBridgeData(MziArticle a)
        {
            this.m_Article = a;
            this.m_MziControl = a.GetSelectedControl();
        }

        public MziArticle Article
        {
            get
            {
                return this.m_Article;
            }
        }

        public IMziControl BridgeControl
        {
            get
            {
                return this.m_MziControl;
            }
        }
    }
}
