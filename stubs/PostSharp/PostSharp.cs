// Stand-in for PostSharp (not served here), a compile-time weaver: the base types and attributes
// the code names. Nothing weaves them in, so the aspects compile and stay inert.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace PostSharp.Aspects
{
    /// <summary>Base of an aspect whose OnEntry and OnExit run around a marked method.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public int AttributePriority { get; set; }

        public virtual void OnEntry(MethodExecutionArgs args) { }

        public virtual void OnExit(MethodExecutionArgs args) { }
    }

    /// <summary>The marked method and the arguments of one call.</summary>
    public class MethodExecutionArgs
    {
        public MethodExecutionArgs(MethodBase method, Arguments arguments)
        {
            Method = method;
            Arguments = arguments;
        }

        public MethodBase Method { get; private set; }

        public Arguments Arguments { get; private set; }
    }

    /// <summary>The arguments of one call, in order.</summary>
    public class Arguments : IEnumerable<object>
    {
        private readonly object[] values;

        public Arguments(params object[] values) { this.values = values ?? new object[0]; }

        public int Count { get { return values.Length; } }

        public object this[int index] { get { return values[index]; } }

        public IEnumerator<object> GetEnumerator() { return ((IEnumerable<object>)values).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }
}

namespace PostSharp.Patterns.Diagnostics
{
    /// <summary>PostSharp's logging attribute; inert without the weaver.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = true)]
    public class LogAttribute : Attribute
    {
        public int AttributePriority { get; set; }
    }
}
