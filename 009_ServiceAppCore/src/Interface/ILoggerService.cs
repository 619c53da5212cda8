/*
 * Declares info and error logging, where the exception for an error is optional.
 */
using System;

namespace ServiceApp.Core.Interface
{
  public interface ILoggerService
  {
    void LogInfo(string info);

    void LogError(string message,Exception ex = null);
  }
}
