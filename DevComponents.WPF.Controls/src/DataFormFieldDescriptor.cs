using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents descriptor for field in the DataForm.
    /// </summary>
    public class DataFormFieldDescriptor
    {
        /// <summary>
        /// Created on first read of SubFields, so the getter never returns null; a null assigned
        /// through the setter is replaced by a new empty collection on the next read.
        /// </summary>
        private IList _SubFields;
        /// <summary>
        /// Null means no explicit sort string was set, and SortString then falls back to
        /// DisplayName.
        /// </summary>
        private string _SortString;
        private bool _HasSubFields;
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the editor settings to assign to the control that is used to edit the field.
        /// </summary>
        /// <value>The editor settings.</value>
        public EditorSettings EditorSettings { get; set; }

        /// <summary>
        /// Gets or sets whether the field is initially expanded when grouped.
        /// </summary>
        /// <value>The is expanded.</value>
        public bool? IsExpanded { get; set; }

        /// <summary>
        /// Gets or sets whether the field is read only.
        /// </summary>
        /// <value>The is read only.</value>
        public bool? IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// <value>The type of the property.</value>
        public Type PropertyType { get; internal set; }

        /// <summary>
        /// Gets or sets the string format to use in the bindings of the fields.
        /// </summary>
        /// <value>The string format.</value>
        public string StringFormat { get; set; }

        /// <summary>
        /// Gets or sets the string used to sort the column.
        /// </summary>
        /// <value>The sort string.</value>
        public string SortString
        {
            get
            {
                // Only null triggers the fallback; an empty string set on purpose is returned as
                // it is.
                if (_SortString == null)
                    return DisplayName;
                return _SortString;
            }
            set
            {
                _SortString = value;
            }
        }

        /// <summary>
        /// Gets or sets the field style.
        /// </summary>
        /// <value>The field style.</value>
        public Style FieldStyle { get; set; }

        /// <summary>
        /// Gets or sets the value template.
        /// </summary>
        /// <value>The value template.</value>
        public DataTemplate ValueTemplate { get; set; }

        /// <summary>
        /// Gets or sets the nested field descriptors.
        /// </summary>
        /// <value>The sub fields.</value>
        public IList SubFields
        {
            get
            {
                // Lazy creation keeps descriptors without nested fields from allocating a
                // collection until SubFields is read.
                if (_SubFields == null)
                {
                    _SubFields = new ObservableCollection<DataFormFieldDescriptor>();
                }
                return _SubFields;
            }
            set
            {
                _SubFields = value;
            }
        }

        /// <summary>
        /// True if the flag was set or the list holds at least one entry. The check reads the
        /// field, not SubFields, so asking never creates the collection.
        /// </summary>
        internal bool HasSubFields
        {
            get { return _HasSubFields || (_SubFields != null && _SubFields.Count > 0); }
            // Setting false does not hide entries already in the list; they still make the getter
            // return true.
            set { _HasSubFields = value; }
        }
        internal bool? IsFieldWritable { get; set; }
    }
}
