using System;

namespace SYVOLIA.CmostPlus.Basics
{
    /// <summary>
    /// Marks a property to be shown as a grid column of the given width.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NeedDataGridViewColumnAttribute : Attribute
    {
        public NeedDataGridViewColumnAttribute(int width)
        {
            Width = width;
        }

        /// <summary>
        /// cellLookupString: the cell offers a list of strings to choose from.
        /// </summary>
        public NeedDataGridViewColumnAttribute(int width, bool cellLookupString) : this(width)
        {
            CellLookupString = cellLookupString;
        }

        public NeedDataGridViewColumnAttribute(int width, StandardValuesType standardValuesType) : this(width)
        {
            StandardValuesType = standardValuesType;
        }

        public int Width { get; }
        public bool CellLookupString { get; }
        public StandardValuesType StandardValuesType { get; }
    }
}
