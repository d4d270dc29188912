/*
 * Shows the user a check-in that the server refused and passes their choice back to the document.
 * The status chosen at construction sets the message, which choices apply and, for "info" only,
 * two editable fields. Each choice method hands one FailureChoice to a FailureSignal, which calls
 * Resolve on the document. UploadFailureField holds a title, a field type and a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObleTor.Clients.FilesOpenObservation;
using ObleTor.Clients.Windows.Util.Api;
using ObleTor.Clients.Windows.Util.Properties;

namespace ObleTor.Clients.Windows.Wrappers
{
    /// <summary>
    /// A check-in the server refused: why ("changed", "deleted", "denied", or "info" when it
    /// needs more information), and the choices, each sent back through the FailureSignal.
    /// </summary>
    partial class UploadFailureWrapper
    {
        /// <summary>
        /// Any status other than changed, deleted or denied gets the message asking for more
        /// information.
        /// </summary>
        private readonly string status;
        private readonly List<IUploadFailureField> fields;

        public UploadFailureWrapper(DataStoreWrapper store, EditableDocument document, string status)
        {
            this.status = status;
            this.eventBus = store.Application.EventBus;
            this.uploadFailed = new FailureSignal(document);
            var node = document.Node;
            itemName = node.Title;
            serverSidePath = new NodePath(node, null, false);
            clientSidePath = new NodePath(node, null, false);
            parentPath = new NodePath(node.Parent, null, false);
            // Only the info status gets fields: a false LeaveAsCheckedOut flag and an empty
            // LogMessage, which the user edits and SaveInfo reads back. For any other status the
            // list stays empty.
            fields = status != "info" ? new List<IUploadFailureField>() : new List<IUploadFailureField>
            {
                new UploadFailureField("Leave as checked out", UploadFailureFieldType.LeaveAsCheckedOut, false),
                new UploadFailureField("Log message", UploadFailureFieldType.LogMessage, "")
            };
        }

        public virtual string Message
        {
            get
            {
                switch (status)
                {
                    case "changed": return PortableCore.editableDocument_node_updated_title + ". " + PortableCore.editableDocument_node_changed + ". " + PortableCore.editableDocument_node_updated_tryagain + ".";
                    case "deleted": return PortableCore.editableDocument_node_deleted_title + ".";
                    case "denied": return PortableCore.editableDocument_node_lost_access + ".";
                    default: return "More information is needed to save this document.";
                }
            }
        }

        public virtual bool CanUseServer { get { return status == "changed"; } }
        /// <summary>
        /// Example: deleted allows UseLocal and Delete but not UseServer; denied allows only Delete
        /// of these three.
        /// </summary>
        public virtual bool CanUseLocal { get { return status == "changed" || status == "deleted"; } }
        public virtual bool CanDelete { get { return true; } }
        public virtual bool IsInfoRequest { get { return status == "info"; } }
        public virtual IList<IUploadFailureField> Fields { get { return fields; } }

        public virtual void UseServer() { uploadFailed.Signal(FailureChoice.UseServer); }
        public virtual void UseLocal() { uploadFailed.Signal(FailureChoice.UseLocal); }
        public virtual void MoveTo(INode destinationFolder, string renameTo = null) { uploadFailed.Signal(FailureChoice.MoveTo, destinationFolder, renameTo); }
        public virtual void Delete() { uploadFailed.Signal(FailureChoice.Delete); }
        public virtual void TryLater() { uploadFailed.Signal(FailureChoice.TryLater); }

        public virtual void SaveInfo()
        {
            // First throws when a field is absent, so SaveInfo works only for the info status and
            // only before Cleanup.
            var leave = fields.First(f => f.FieldType == UploadFailureFieldType.LeaveAsCheckedOut);
            var message = fields.First(f => f.FieldType == UploadFailureFieldType.LogMessage);
            // A Value that is not a bool counts as false. The string cast throws when LogMessage
            // holds anything but a string or null.
            uploadFailed.Signal(FailureChoice.SaveInfo, null, null, leave.Value is bool && (bool)leave.Value, (string)message.Value);
        }

        private void Cleanup()
        {
            // Clears the same list that Fields returns, so anyone holding that list sees it empty.
            fields.Clear();
        }
    }

    /// <summary>
    /// Sends the user's one choice for a refused check-in back to the document.
    /// </summary>
    internal class FailureSignal : IDisposable
    {
        private EditableDocument document;

        public FailureSignal(EditableDocument document)
        {
            this.document = document;
        }

        public void Signal(FailureChoice choice, INode folder = null, string name = null, bool leaveAsCheckedOut = false, string logMessage = null)
        {
            // The document is taken and the field cleared before Resolve, so only the first Signal
            // reaches the document and later calls find null and return.
            var target = document;
            document = null;
            if (target != null)
                target.Resolve(choice, folder, name, leaveAsCheckedOut, logMessage);
        }

        public void Dispose()
        {
            // After this, every Signal call is ignored.
            document = null;
        }
    }

    /// <summary>
    /// Value starts as given and then holds whatever the user enters; SaveInfo reads it back.
    /// </summary>
    internal class UploadFailureField : IUploadFailureField
    {
        public UploadFailureField(string title, UploadFailureFieldType fieldType, object value)
        {
            Title = title;
            FieldType = fieldType;
            Value = value;
        }

        public string Title { get; private set; }
        public UploadFailureFieldType FieldType { get; set; }
        public object Value { get; set; }
    }
}
