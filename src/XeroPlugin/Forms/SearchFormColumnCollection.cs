/*
 * Columns of the search dialog: each names a property path, header text and value type. Clone
 * copies the list, not the columns, so both lists share the same column objects.
 */
using System.Collections.Generic;

namespace XeroPlugin.Forms
{
    public class SearchFormColumn
    {
        public string PropertyPath { get; set; }
        public string Header { get; set; }
        public SearchFormColumnTypes ColumnType { get; set; }
    }

    public class SearchFormColumnCollection : List<SearchFormColumn>
    {
        public void Add(string property_path, string header, SearchFormColumnTypes column_type)
        {
            Add(new SearchFormColumn { PropertyPath = property_path, Header = header, ColumnType = column_type });
        }

        public SearchFormColumnCollection Clone()
        {
            var clone = new SearchFormColumnCollection();
            clone.AddRange(this);
            return clone;
        }
    }
}
