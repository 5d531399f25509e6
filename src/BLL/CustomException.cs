using System;

namespace CaltaTo.BLL
{
    /// <summary>
    /// An exception that says how it is logged when it reaches App's handler.
    /// </summary>
    public class CustomException : Exception
    {
        public ExceptionLevel Level { get; }

        public CustomException(string message, ExceptionLevel level) : base(message)
        {
            Level = level;
        }
    }

    public enum ExceptionLevel
    {
        Error,
        Warn,
        Information
    }
}
