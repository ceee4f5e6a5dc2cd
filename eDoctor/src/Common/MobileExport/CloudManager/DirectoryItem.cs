/*
 * Holds an ID, name and full path for a directory entry, and orders entries by Name so lists of
 * them can be sorted.
 */
namespace eDoctor.Common.MobileExport.CloudManager
{
    using System;

    public class DirectoryItem : IComparable
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string FullPath { get; set; }
        /// <summary>
        /// Null sorts before every item; a non-DirectoryItem argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            DirectoryItem otherItem = obj as DirectoryItem;
            if (otherItem != null)
                return this.Name.CompareTo(otherItem.Name);
            else
                throw new ArgumentException("Object is not a DirectoryItem");
        }
    }
}
