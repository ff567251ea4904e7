using System;
using System.Drawing;
using System.Windows.Forms;

namespace Lanralin.DGui
{
    /// <summary>
    /// A top-level window of its own beside the main window (e.g. the chat window). The subclass
    /// builds its content in InitializeComponent (called by the constructor) and is told of each
    /// activation through OnControlActivate; ForceClose closes it for good.
    /// </summary>
    public abstract class ExtraWindow : Form, ICloneable
    {
        public enum Status
        {
            Ready,
            Active,
            Closed,
        }

        bool m_Activated;

        protected ExtraWindow()
        {
            WindowStatus = Status.Ready;
            InitializeComponent();
        }

        /// <summary>The name the window is listed under.</summary>
        public string ControlName { get; set; }

        public Status WindowStatus { get; set; }

        /// <summary>Where the window opens.</summary>
        public Point WindowLocation
        {
            get { return Location; }
            set
            {
                StartPosition = FormStartPosition.Manual;
                Location = value;
            }
        }

        /// <summary>The size the window opens with.</summary>
        public Size WindowSize
        {
            get { return Size; }
            set { Size = value; }
        }

        protected abstract void InitializeComponent();

        public abstract object Clone();

        /// <summary>Called on every activation; firstTime only on the first one.</summary>
        protected abstract void OnControlActivate(bool firstTime);

        /// <summary>Closes the window even where a plain close would only hide it.</summary>
        public virtual void ForceClose()
        {
            Close();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            DoActivate();
        }

        /// <summary>A window shown is active from then on, even where no window manager activates it.</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!m_Activated)
                DoActivate();
        }

        void DoActivate()
        {
            bool first = !m_Activated;
            m_Activated = true;
            OnControlActivate(first);
        }
    }
}
