// Stand-in for MvvmCross 8 (MvvmCross, MvvmCross.Forms, MvvmCross.Plugin.Messenger), which has no
// build for this platform here: the IoC container (constructor injection, lazy singletons, open
// generics), the application and its start, view models, commands, the navigation service, the
// messenger hub and the Forms page presenter, with only the members the field-service app uses.
using System;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>The container of the running app; MvxIoCProvider.Initialize() sets a new one.</summary>
        public static IMvxIoCProvider IoCProvider { get; internal set; }
    }
}

namespace MvvmCross.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message) : base(message) { }
        public MvxException(Exception innerException, string message) : base(message, innerException) { }
    }
}
