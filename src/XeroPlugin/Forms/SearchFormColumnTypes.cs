/*
 * Lists the value kinds a search form column can hold, numbered from zero.
 */
using System;
using System.Windows.Forms;

namespace XeroPlugin.Forms
{
    public enum SearchFormColumnTypes
    {
        Boolean =    0,
        Date =       1,
        Decimal =    2,
        Integer =   3,
        String =    4
    }

}
