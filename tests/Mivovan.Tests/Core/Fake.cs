/*
 * Builds interface fakes on DispatchProxy. Create makes the proxy, stores the member-name handlers
 * in it, and returns both the T view for the code under test and the Fake view for reading Calls.
 * Each interface call lands in Invoke, which logs the member name, runs the matching handler or
 * falls back to Default, and wraps plain answers in Task<T> where the signature needs one.
 * Property getters arrive as "get_Name", so handlers for properties use that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Mivovan.Tests.Core
{
    /// <summary>
    /// Test double for the interfaces the host would hand in: answers the members named in the
    /// handlers, gives default (or a completed task) for the rest and records every call.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Set only in Create; Invoke reads it, so proxies must come from Create and not from
        /// DispatchProxy directly.
        /// </summary>
        private Dictionary<string, Func<object[], object>> _handlers;

        public List<string> Calls { get; } = new List<string>();

        public static T Create(out Fake<T> fake, params (string member, Func<object[], object> answer)[] handlers)
        {
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            fake = (Fake<T>)(object)proxy;
            // Keys are bare member names, so overloads share one handler, and two handlers with
            // the same name make ToDictionary throw.
            fake._handlers = handlers.ToDictionary(h => h.member, h => h.answer);
            return proxy;
        }

        public static T Create(params (string member, Func<object[], object> answer)[] handlers) => Create(out _, handlers);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add(method.Name);
            var type = method.ReturnType;
            var result = _handlers.TryGetValue(method.Name, out var answer) ? answer(args) : Default(type);
            // A handler may return either a finished task or a plain value; only the plain value
            // is wrapped, for example 5 for Task<int> becomes Task.FromResult(5).
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) && !(result is Task))
            {
                return FromResult(type.GetGenericArguments()[0], result);
            }
            return result;
        }

        private static object Default(Type type)
        {
            if (type == typeof(void)) return null;
            if (type == typeof(Task)) return Task.CompletedTask;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // Recursive: Task<int> gives a completed task holding 0, while Task<string> gives
                // one holding null.
                return FromResult(type.GetGenericArguments()[0], Default(type.GetGenericArguments()[0]));
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Task.FromResult is generic, so it is closed over the runtime type by reflection.
        /// </summary>
        private static object FromResult(Type type, object value) =>
            typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type).Invoke(null, new[] { value });
    }
}
