/*
 * Defines a serializable exception that wraps a message and its causing exception.
 */
using System;

namespace eDoctor.Common
{
    [Serializable]
    public class NoDomElementException : Exception
    {
        public NoDomElementException(string message, Exception innerEx) : base(message, innerEx)
        {
        }
    }
}
