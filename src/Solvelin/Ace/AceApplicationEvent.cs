using System;

namespace Solvelin.Ace
{
	public delegate void VoidDelegateVoid();

	public delegate void VoidDelegateString(string s);

	public enum AceApplicationEventType
	{
		ViewActivated,
		Selected,
		SetCurrentTabHasAceSkinChanged,
		BeforeShowContextMenu,
		RefreshSkin,
		OptionsSet,
		OptionPropertyChanged,
		MziActiveControlChanged,
		NewMziPage,
		ControlAddedToArticle,
		ControlReleasedFromArticle,
		ControlAddedToPage,
		ControlReleasedFromPage,
		ControlDockingChanged,
		TitleBarCaptionClicked,
		TitleBarQueryDragDrop,
		TooltipLinkClicked,
		TooltipLinkShow,
		PortfolioRebalanceRequested,
	}

	/// <summary>
	/// An event of the application sent to its listeners and controls. EventData is the main
	/// object of the event (a panel, a caption event), EventData1 a second one (an article, a page).
	/// A listener may set Cancel to stop the action the event announces.
	/// </summary>
	public class AceApplicationEventArgs : EventArgs
	{
		public AceApplicationEventArgs(AceApplicationEventType eventType, object eventData = null, object eventData1 = null)
		{
			EventType = eventType;
			EventData = eventData;
			EventData1 = eventData1;
		}

		public AceApplicationEventType EventType { get; private set; }

		public object EventData { get; private set; }

		public object EventData1 { get; private set; }

		public bool Cancel { get; set; }
	}

	public delegate void AceApplicationEventHandler(object sender, AceApplicationEventArgs e);
}
