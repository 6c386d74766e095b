/*
 * Defines an exception type whose message is the caller's string, passed unchanged to the base
 * Exception.
 */
using System;

namespace ApiFactory2net8.Services.SrvDb
{
    public class TicketNotFoundException : Exception
    {
        public TicketNotFoundException(string err)
            : base(err)
        {
        }
    }
}
