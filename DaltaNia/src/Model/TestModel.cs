/*
 * Holds a DoTest method with an empty body, so calling it has no effect.
 */
namespace DaltaNia.Model
{
    using System.Data;
    [Logger]
    public class TestModel
    {
        public static void DoTest()
        {
        }
    }
}
