/*
 * Defines a small exception hierarchy rooted in ValbeliaException, which derives from
 * System.Exception. Each subclass repeats the base's three constructors (none, message, message
 * plus inner exception), passes its arguments straight to the base and adds no state, so a catch
 * of ValbeliaException handles all of them.
 */
using System;

namespace AldaNia.ConnectivityModel
{
    // Exceptions

    public class ValbeliaException : Exception
    {
        public ValbeliaException()
        {
        }

        public ValbeliaException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Passing innerException to the base keeps a wrapped lower-level failure reachable through
        /// InnerException.
        /// </summary>
        public ValbeliaException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }

    /// <summary>
    /// Subclasses ValbeliaException, so a catch of the base type also takes this one; list its catch
    /// first where it needs separate handling.
    /// </summary>
    public class DeviceNotConnectedException : ValbeliaException
    {
        public DeviceNotConnectedException()
        {
        }

        public DeviceNotConnectedException(string msg) : base(msg)
        {
        }

        public DeviceNotConnectedException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }

    public class SessionException : ValbeliaException
    {
        public SessionException(){ }

        public SessionException(string msg) : base(msg)
        {
        }

        public SessionException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }

    /// <summary>
    /// With no members of its own, only its type tells this exception apart in a catch clause.
    /// </summary>
    public class ContainerNotFoundException : ValbeliaException
    {
        public ContainerNotFoundException() { }

        public ContainerNotFoundException(string msg) : base(msg)
        {
        }

        public ContainerNotFoundException(string msg, Exception innerException) : base(msg, innerException)
        {
        }
    }
}
