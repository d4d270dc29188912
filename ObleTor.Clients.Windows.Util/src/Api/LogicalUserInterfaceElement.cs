/*
 * Names UI areas, plus Any, which is first and so zero.
 */
namespace ObleTor.Clients.Windows.Util.Api
{
public enum LogicalUserInterfaceElement
{
    Any,
    LeftMenu,
    Stack,
    MainMenu,
    ContextMenu,
    PreviewPane
}
}
