using System.Collections.Generic;

namespace ObleTor.Clients.Windows.Ui.ViewModels {
	/// <summary>
	/// The names of the properties whose change the detector has seen.
	/// </summary>
	partial class PropertyChangeDetector<TSource> {
		private ISet<string> actualProperties;
	}
}
