/*
 * Stores a coded key-value setting with a masked view. ValueExt returns the raw Value unless
 * IsHidden is set, in which case it returns asterisks; writing ValueExt stores the raw text in
 * Value.
 */
using System;

namespace eDoctor.Model
{
    public class Setting
    {
        public virtual long ID { get; set; }

        public virtual long Code { get; set; }

        public virtual string Title { get; set; }

        public virtual string Value { get; set; }

        public virtual bool IsHidden { get; set; }

        public string ValueExt
        {
            get
            {
                if (IsHidden)
                {
                    // That one title always shows seven asterisks, whatever its length. Other
                    // hidden values get one asterisk per character, so "abc" shows "***" and null
                    // shows "".
                    if (Title.Equals("EasymedLoginPIN"))
                        return "*******";
                    else
                    {
                        int numOfChars = Value == null ? 0 : Value.Length;

                        return new string('*', numOfChars);
                    }
                }
                else
                {
                    return Value;
                }
            }
            set
            {
                Value = value;
            }
        }

        /// <summary>
        /// Plain flag with no link to IsHidden or Value; nothing in this class reads it.
        /// </summary>
        private bool _IsReadOnlyFlagExt = false;
        public bool IsReadOnlyFlagExt
        {
            get
            {
                return _IsReadOnlyFlagExt;
            }
            set
            {
                _IsReadOnlyFlagExt = value;
            }
        }
    }
}
