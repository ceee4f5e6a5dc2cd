/*
 * Attribute that carries one settable DisplayName string, set as a named argument since the only
 * constructor takes no parameters.
 */
using System;
using System.ComponentModel;

namespace Utilities
{
    /// <summary>
    /// No AttributeUsage is declared, so the default usage applies and the compiler does not limit
    /// it to enum members.
    /// </summary>
    public class EnumDisplayNameAttribute : Attribute
    {
        private string _displayName;

        #region Properties

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
        #endregion

        #region  Constructors

        public EnumDisplayNameAttribute()
        {
        }
        #endregion
    }
}
