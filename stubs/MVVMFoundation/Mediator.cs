// Stand-in for the MVVM Foundation Mediator, which the package registry does not serve.
// Only the members that the program calls (Instance, Register, NotifyColleagues), plus the receiving
// side: a colleague marks a one-parameter method with [MediatorMessageSink("message")].

using System;
using System.Collections.Generic;
using System.Reflection;

namespace MVVMFoundation
{
    /// <summary>Marks a colleague's method (one parameter) that receives the message with the given name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MediatorMessageSinkAttribute : Attribute
    {
        public MediatorMessageSinkAttribute(string message)
        {
            Message = message;
        }

        /// <summary>The message name.</summary>
        public string Message { get; }
    }

    /// <summary>Delivers messages to registered colleagues, held weakly so registration keeps none of them alive.</summary>
    public class Mediator
    {
        private sealed class Sink
        {
            public WeakReference Target;
            public MethodInfo Method;
        }

        public static Mediator Instance { get; } = new Mediator();

        private readonly object _sync = new object();
        private readonly Dictionary<string, List<Sink>> _sinks = new Dictionary<string, List<Sink>>();

        /// <summary>Registers the instance methods of <paramref name="colleague"/> marked with <see cref="MediatorMessageSinkAttribute"/>
        /// (public and protected ones, inherited or not, and its own private ones).</summary>
        public void Register(object colleague)
        {
            if (colleague == null) throw new ArgumentNullException(nameof(colleague));
            var target = new WeakReference(colleague);
            Type type = colleague.GetType();
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (MediatorMessageSinkAttribute attribute in method.GetCustomAttributes<MediatorMessageSinkAttribute>())
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != 1)
                        throw new InvalidOperationException($"{type}.{method.Name}: a message sink takes one parameter.");
                    lock (_sync)
                    {
                        if (!_sinks.TryGetValue(attribute.Message, out List<Sink> sinks))
                            _sinks[attribute.Message] = sinks = new List<Sink>();
                        sinks.Add(new Sink { Target = target, Method = method });
                    }
                }
            }
        }

        /// <summary>Calls every live colleague's sink for <paramref name="message"/> with <paramref name="parameter"/>.</summary>
        public void NotifyColleagues<T>(string message, T parameter)
        {
            var calls = new List<(object Target, MethodInfo Method)>();
            lock (_sync)
            {
                if (!_sinks.TryGetValue(message, out List<Sink> sinks))
                    return;
                sinks.RemoveAll(s => !s.Target.IsAlive);
                foreach (Sink sink in sinks)
                {
                    object target = sink.Target.Target;
                    if (target != null)
                        calls.Add((target, sink.Method));
                }
            }
            foreach ((object target, MethodInfo method) in calls)
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new object[] { parameter }, null);
        }
    }
}
