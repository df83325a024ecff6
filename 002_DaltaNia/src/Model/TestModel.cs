namespace DaltaNia.Model
{
    using PostSharp.Extensibility;
    using System.Data;
    /// <summary>
    /// Every method of this class runs inside a read-committed transaction through the aspect.
    /// </summary>
    [TransactionScopeAspect(IsolationLevel=IsolationLevel.ReadCommitted)]
    public class TestModel
    {
        public static void DoTest()
        {
        }
    }
}
