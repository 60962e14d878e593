using System;

namespace TeltaVia.Exceptions
{
    /// <summary>
    /// Thrown when a command gets a parameter of another type than it takes, or null for a value
    /// type.
    /// </summary>
    public class InvalidCommandParameterException : Exception
    {
        public InvalidCommandParameterException(Type expectedType, Type actualType)
            : base($"Command parameter of type {expectedType.FullName} expected, {actualType.FullName} given.")
        {
        }

        public InvalidCommandParameterException(Type expectedType)
            : base($"Command parameter of type {expectedType.FullName} expected, null given.")
        {
        }
    }
}
