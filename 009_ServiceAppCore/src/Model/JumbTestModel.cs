/*
 * Pairs a step number with a test name.
 */
namespace ServiceApp.Core.Model
{
    public class JumbTestModel
    {
        public int Step { get; set; }
        public string TestName { get; set; }
    }
}
