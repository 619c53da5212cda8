// Runs the field-service backend and identity stand-in (Backend) until Ctrl+C:
//   FieldServiceBackend [seed file] [port (5090)] [user the identity server signs in]
using System;
using System.Threading;

namespace FieldServiceBackend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var seed = args.Length > 0 ? args[0] : System.IO.Path.Combine(AppContext.BaseDirectory, "seed.json");
            using var backend = new Backend(seed, args.Length > 1 ? int.Parse(args[1]) : 5090);
            if (args.Length > 2)
            {
                backend.SignInUser = args[2];
            }
            Console.WriteLine($"Backend and identity server at {backend.Url} (signs in {backend.SignInUser ?? "nobody"}); Ctrl+C stops it.");
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
