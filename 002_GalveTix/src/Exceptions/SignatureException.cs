/*
 * An exception that carries a message and a list of extra messages, each kept in a
 * SignatureExceptionItem that prints as its own text.
 */
using System;
using System.Collections.Generic;

namespace GalveTix.Exceptions
{
    /// <summary>
    /// Thrown when the XML can't be signed.
    /// </summary>
    public class SignatureException : Exception
    {
        public List<SignatureExceptionItem> errors { get; private set; }

        public SignatureException(string message)
            : base(message)
        {
            // The list starts empty, so callers can add items after construction without a null
            // check.
            errors = new List<SignatureExceptionItem>();
        }
    }

    public class SignatureExceptionItem
    {
        public string Message { get; private set; }

        public SignatureExceptionItem(string message)
        {
            Message = message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
