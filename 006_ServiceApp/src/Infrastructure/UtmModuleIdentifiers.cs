/*
 * Holds one fixed string identifier constant for the UTM module assembly.
 */
namespace ServiceApp.Infrastructure
{
    public static class UtmModuleIdentifiers
    {
        public const string AssemblyId = "8ca6f476-60ce-4f1c-be9d-0e8d912061e2";
    }
}
