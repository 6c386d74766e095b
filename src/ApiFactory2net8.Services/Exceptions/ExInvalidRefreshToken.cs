/*
 * Exception type with a message-only constructor and a message-plus-inner-exception constructor,
 * adding no members.
 */
using System;

namespace ApiFactory2net8.Services.Exceptions
{
    public class ExInvalidRefreshToken:Exception
    {
        public ExInvalidRefreshToken(string msg):base(msg) { }
        public ExInvalidRefreshToken(string msg, Exception ex) : base(msg, ex) { }
    }
}
