// Stand-in for parts of the DevComponents WPF control library that were not shipped with this
// project: the enums its shipped files use.
namespace DevComponents.WPF.Controls
{
    public enum PropertySorting { Unsorted, Ascending, Descending }

    public enum NavigationDirection { Up, Down, Left, Right }

    public enum BeginEditTriggerMode
    {
        Click, ClickSelected, ClickOrKeyDown, ClickOrKeyDownSelected,
        DoubleClick, DoubleClickSelected, DoubleClickOrKeyDown, DoubleClickOrKeyDownSelected,
        GotFocus
    }

    public enum ValidationErrorNotificationType { ErrorTemplate, MessageBox }

    public enum RowPin { NotPinned, Top, Bottom }

    public enum LayoutUnit { Pixel, Item }

    public enum EditEndingAction { Commit, Cancel }

    public enum MouseSelectMode { Left, Right, Both }

    public enum ScrollMode { Normal, Deferred }
}
