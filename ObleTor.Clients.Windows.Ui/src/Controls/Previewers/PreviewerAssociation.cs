/*
 * Pairs a file extension with a previewer type; Matches compares extensions ignoring case, so
 * "PDF" matches "pdf", and two nulls also match.
 */
using System;

namespace ObleTor.Clients.Windows.Ui.Controls.Previewers
{
    public class PreviewerAssociation
    {
        public string Extension { get; set; }

        public Type Type { get; set; }

        public bool Matches(string extension)
        {
            return string.Compare(Extension, extension, true) == 0;
        }

        public override string ToString()
        {
            return string.Format("{0} -> {1}", Extension, Type);
        }
    }
}
