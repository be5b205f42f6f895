/*
 * Exception type with no added members, passing an optional message and inner exception to the
 * base class.
 */
using System;

namespace CShellApp
{
    public class adminException : Exception
    {
        public adminException()
        {
        }

        public adminException(string message)
            : base(message)
        {
        }

        public adminException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
