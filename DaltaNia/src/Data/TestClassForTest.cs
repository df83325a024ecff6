/*
 * Holds an empty constructor and a protected method that assigns a local string.
 */
using System;

namespace DaltaNia.Data
{
    public class TestClassForTest
    {
        public TestClassForTest()
        {

        }

        protected void DoSomething()
        {
            String tmp = "HelloWorld";
            
        }
    }
}
