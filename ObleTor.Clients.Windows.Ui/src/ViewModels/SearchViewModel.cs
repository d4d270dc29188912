/*
 * Holds the search box state: the text, the search type and the node that a Node search runs in. A
 * change notification is raised on each set. The three context flags present SearchType as
 * separate booleans. Each flag setter ignores the value assigned and switches SearchType to its
 * own type when it is not already that type, so assigning false also selects it.
 */
using System.ComponentModel;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Extensions;

namespace ObleTor.Clients.Windows.Ui.ViewModels
{
	public class SearchViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		string searchText;
		SearchType searchType;
		INode nodeSearchRoot;
		
		public INode NodeSearchRoot
		{
			get
			{
				return nodeSearchRoot;
			}
			set
			{
				nodeSearchRoot = value;
				PropertyChanged.Raise(this, x => x.NodeSearchRoot);
			}
		}

		/// <summary>
		/// A new search box starts with empty text, Local type and no root.
		/// </summary>
		public SearchViewModel()
		{
			searchText = "";
			searchType = SearchType.Local;
		}

		/// <summary>
		/// Copies the fields directly, so no PropertyChanged fires, and handlers on the source
		/// instance are not carried over.
		/// </summary>
		public SearchViewModel(SearchViewModel other)
		{

			searchText = other.SearchText;
			searchType = other.SearchType;
			nodeSearchRoot = other.NodeSearchRoot;
		}

		public string SearchText
		{
			get
			{
				return searchText;
			}
			set
			{
				searchText = value;
				PropertyChanged.Raise(this, x => x.SearchText);
			}
		}

		public SearchType SearchType
		{
			get
			{
				return searchType;
			}
			// Also raises all three context flags, because each one is read from searchType.
			set
			{
				searchType = value;
				PropertyChanged.Raise(this, x => x.SearchType);

				PropertyChanged.Raise(this, x => x.IsLocalContext);
				PropertyChanged.Raise(this, x => x.IsServerContext);
				PropertyChanged.Raise(this, x => x.IsNodeContext);

			}
		}

		public bool IsLocalContext
		{
			get
			{
				return searchType == SearchType.Local;
			}
			set
			{
				if (SearchType != SearchType.Local)
				{
					SearchType = SearchType.Local;
				}
			}
		}

		public bool IsServerContext
		{
			get
			{
				return searchType == SearchType.Server;
			}
			set
			{
				if (SearchType != SearchType.Server)
				{
					SearchType = SearchType.Server;
				}
			}
		}

		public bool IsNodeContext
		{
			get
			{
				return searchType == SearchType.Node;
			}
			set
			{
				if (SearchType != SearchType.Node)
				{
					SearchType = SearchType.Node;
				}
			}
		}


	}
}
