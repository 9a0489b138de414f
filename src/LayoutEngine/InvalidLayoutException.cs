/*
 * Exception with or without a message; it adds no fields or behaviour beyond System.Exception.
 */
using System;
namespace torneTec.HostCoreServer.LayoutEngine
{
    public class InvalidLayoutException : Exception
    {
        public InvalidLayoutException()
        {
        }

        public InvalidLayoutException(string message)
            : base(message)
        {
        }
    }
}
