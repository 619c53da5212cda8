/*
 * HandleFunction runs an async function and Handle takes an exception, both with an optional
 * ApiException callback and a bool result. Handle navigates to login by default.
 */
using System;
using System.Threading.Tasks;
using ServiceApp.Core.Infrastructure.Exceptions;

namespace ServiceApp.Core.Interfaces
{
    public interface IExceptionHandler
    {
        Task<bool> HandleFunction(Func<Task> function, Func<ApiException, Task> handleException = null);
        Task<bool> Handle(Exception exception, Func<ApiException, Task> handleException = null, bool navigateToLoginPage = true);
    }
}
