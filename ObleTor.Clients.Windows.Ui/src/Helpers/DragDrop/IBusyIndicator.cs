namespace ObleTor.Clients.Windows.Ui.Helpers.DragDrop
{
	/// <summary>
	/// Something that shows that work is under way.
	/// </summary>
	public interface IBusyIndicator
	{
		void Busy();

		void Done();
	}
}
