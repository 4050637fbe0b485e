/*
 * Exception for a failed message send. It can carry the IMDataPackage involved in _errorPackage,
 * which only the two-argument constructor sets; the other constructors leave it null.
 */
using com.ralvitec.net.im.Package;
using System;

namespace com.ralvitec.net.im.exception
{
    public class SendMessageException : Exception
    {
        public IMDataPackage _errorPackage { get; private set; }
        public SendMessageException()
        {
        }

        public SendMessageException(String message, IMDataPackage errorPackage) : base(message)
        {
            this._errorPackage = errorPackage;
        }

        public SendMessageException(String message) : base(message)
        {
        }
    }
}
