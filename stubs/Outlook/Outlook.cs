// Stand-in for Outlook's interop types (Outlook is a host program that can't be had here): the
// members the document launcher calls to attach a document to a new e-mail. These interfaces
// carry no COM identity, so on Windows Outlook's own interop assembly takes this file's place.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlAttachmentType
    {
        olByValue = 1
    }

    public interface Application
    {
        Inspector ActiveInspector();

        object CreateItem(OlItemType itemType);
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public interface Attachments
    {
        object Add(object source, object type, object position, object displayName);
    }

    public interface _MailItem
    {
        string Subject { get; set; }
        Attachments Attachments { get; }
        DateTime CreationTime { get; }
        bool Sent { get; }

        void Display(object modal);
    }
}
