// Stand-in for the interface of the autocomplete text box library (WpfControls) that the token
// box implements; the library itself is not shipped with this project.
using System.Collections;

namespace WpfControls
{
    public interface ISuggestionProvider
    {
        IEnumerable GetSuggestions(string filter);
    }
}
