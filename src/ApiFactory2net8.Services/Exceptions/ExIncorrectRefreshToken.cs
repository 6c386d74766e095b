/*
 * Exception type with a message-only constructor and a message-plus-inner-exception constructor,
 * adding no members.
 */
using System;

namespace ApiFactory2net8.Services.Exceptions
{
    public class ExIncorrectRefreshToken : Exception
  {
    public ExIncorrectRefreshToken(string msg) : base(msg) { }
    public ExIncorrectRefreshToken(string msg, Exception ex) : base(msg, ex) { }
  }
}
