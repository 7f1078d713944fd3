using System;
using System.Collections.Generic;

namespace GalveTix.Exceptions
{
    /// <summary>
    /// Thrown when a signed XML fails its schema; errors holds every message the validator collected.
    /// </summary>
    public class ValidationException : Exception
    {
        public List<ValidationExceptionItem> errors { get; private set; }

        public ValidationException(string message)
            : base(message)
        {
            errors = new List<ValidationExceptionItem>();
        }
    }

    /// <summary>
    /// One schema message with the line and position where it was found.
    /// </summary>
    public class ValidationExceptionItem
    {
        public string Message { get; private set; }
        public int Line { get; private set; }
        public int Position { get; private set; }

        public ValidationExceptionItem(string message, int line, int position)
        {
            Message = message;
            Line = line;
            Position = position;
        }

        public override string ToString()
        {
            return Message + " at line " + Line + ", position " + Position;
        }
    }
}
