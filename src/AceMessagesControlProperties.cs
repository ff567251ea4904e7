/*
 * Holds the set of message sources a messages control shows, and raises SourcesToShowChanged with
 * the added and removed sources whenever the set is replaced or the current collection reports its
 * own change. All constructors and XML loading assign through the SourcesToShow setter, so the
 * setter alone subscribes to the collection, computes differences and fires the event.
 */
using System;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Lanralin;
namespace Solvelin.Ace.UI
{
	[SaveAsElement()]
    public class AceMessagesControlProperties: MziObject
	{
		private AceMessagesSourcesCollection m_SourcesToShow;
		public AceMessagesControlProperties()
			: this(new AceMessagesSourcesCollection())
		{
		}

		public AceMessagesControlProperties(AceMessagesSourcesCollection sourcesToShow)
		{
			// A null collection is rejected here, because the setter would silently ignore it and
			// leave the property null.
			if (sourcesToShow == null)
			{
				throw new AceException("AceMessagesControlProperties constructor: sourcesToShow is null");
			}
			this.SourcesToShow = sourcesToShow;
		}

		public AceMessagesControlProperties(AceMessageSource aceMessagesSource)
		{
			if (aceMessagesSource == null)
			{
				throw new AceException("AceMessagesControlProperties constructor: aceMessagesSource is null");
			}
			// The single source is wrapped in a new one-element collection, so it is reported as
			// added.
			AceMessagesSourcesCollection oNewSources = new AceMessagesSourcesCollection();
			oNewSources.Add(aceMessagesSource);
			this.SourcesToShow = oNewSources;
		}

		#region EventHandlers

		public event SourcesCollectionChangedEventHandler SourcesToShowChanged;

		private void OnSourcesToShowChanged(List<AceMessageSource> addedSources, List<AceMessageSource> removedSources)
		{
			this.OnSourcesToShowChanged((new SourcesCollectionChangedEventArgs(addedSources, removedSources)));
		}
		private void OnSourcesToShowChanged(SourcesCollectionChangedEventArgs e)
		{
			if (this.SourcesToShowChanged != null)
			{
				this.SourcesToShowChanged(this, e);
			}
		}

		/// <summary>
		/// Edits made in place to the current collection are forwarded with that collection's own
		/// event arguments.
		/// </summary>
		private void HandleSourcesToShowCollectionChanged(object sender, SourcesCollectionChangedEventArgs e)
		{
			this.OnSourcesToShowChanged(e);
		}

		#endregion		

		[GlobalizedCategory("Properties")]
		[Saveable()]
		[GlobalizedDisplayName("מראה הודעות ממקורות")]
		public AceMessagesSourcesCollection SourcesToShow
		{
			get { return this.m_SourcesToShow; }
			set
			{
				// Null or an equal collection is ignored: no event fires and the existing
				// subscription stays.
				if (value == null || (this.m_SourcesToShow != null && this.m_SourcesToShow.Equals(value))) return;

				List<AceMessageSource> addedSources;
				List<AceMessageSource> removedSources = new List<AceMessageSource>();

				// Example: old {A,B}, new {B,C} gives added {C} and removed {A}.
				if ((this.m_SourcesToShow != null) && (this.m_SourcesToShow.Count > 0))
				{
					addedSources = new List<AceMessageSource>();
					foreach (AceMessageSource source in value)
					{
						if (!this.m_SourcesToShow.Contains(source))
						{
							addedSources.Add(source);
						}
					}

					foreach (AceMessageSource source in this.m_SourcesToShow)
					{
						if (!value.Contains(source))
						{
							removedSources.Add(source);
						}
					}
				}
				else
				{
					// With no previous sources, every new source counts as added and none as
					// removed.
					addedSources = new List<AceMessageSource>(value);
				}

				if (this.m_SourcesToShow != null)
				{
					// Unsubscribing keeps edits to the replaced collection from raising this
					// object's event.
					this.m_SourcesToShow.CollectionChanged -= this.HandleSourcesToShowCollectionChanged;
				}

				this.m_SourcesToShow = value;
				this.m_SourcesToShow.CollectionChanged += HandleSourcesToShowCollectionChanged;

				this.OnSourcesToShowChanged(addedSources, removedSources);
			}
		}

		public override void LoadFromElement(System.Xml.XmlElement xmlElement)
		{
			// If no saved collection element is found, the current sources are kept unchanged.
			XmlNode oAceMessagesSourcesCollectionNode = xmlElement.SelectSingleNode("./SourcesToShow/" + typeof(AceMessagesSourcesCollection).FullName);
			if (oAceMessagesSourcesCollectionNode != null)
			{
				AceMessagesSourcesCollection oNewSources = new AceMessagesSourcesCollection();
				oNewSources.LoadFromElement(oAceMessagesSourcesCollectionNode as XmlElement);
				this.SourcesToShow = oNewSources;
			}
		}
	}
}
