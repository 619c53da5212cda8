/*
 * Declares a source of ILogger instances keyed by a Type or generic argument.
 */
using System;

namespace ZalreLin.Utilities.Logger
{
    interface ILogManager
    {
        ILogger GetLogger(Type type);
        ILogger GetLogger<T>();
    }
}
