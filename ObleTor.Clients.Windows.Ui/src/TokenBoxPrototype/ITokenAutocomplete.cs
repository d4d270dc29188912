using System.Collections.Generic;

namespace TokenBoxPrototype.Control
{
	/// <summary>
	/// Supplies the objects a token box offers for what was typed.
	/// </summary>
	public interface ITokenAutocomplete
	{
		List<object> ObjectsMatchingInput(string input);
	}
}
