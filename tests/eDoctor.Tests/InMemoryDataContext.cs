/*
 * Gives tests an IDataContext with no database behind it. Create builds a RealProxy for the
 * interface and returns its transparent proxy, so every interface call arrives at Invoke as a
 * message. Invoke matches property getters that return IObjectSet<X>. Each such getter gets one
 * InMemoryObjectSet<X>, built on its first read and cached in _sets, so items added through a
 * property are still there on later reads of it. Calls to Save only increment Saves, and any other
 * call returns null. The object sets keep their items in a list, so repository queries run as LINQ
 * to Objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using eDoctor.Repositories;

namespace eDoctor.Tests
{
    /// <summary>
    /// An object set over a list, for the repositories under test.
    /// </summary>
    public class InMemoryObjectSet<T> : IObjectSet<T> where T : class
    {
        /// <summary>
        /// Add and Attach both append, and Delete and Detach both remove the first equal item. An
        /// entity added twice is listed twice.
        /// </summary>
        private readonly List<T> _items = new List<T>();
        /// <summary>
        /// Each read wraps the list as it is now, so a query executed later sees items added after
        /// it was built.
        /// </summary>
        private IQueryable<T> Query { get { return _items.AsQueryable(); } }

        public void AddObject(T entity) { _items.Add(entity); }
        public void Attach(T entity) { _items.Add(entity); }
        public void DeleteObject(T entity) { _items.Remove(entity); }
        public void Detach(T entity) { _items.Remove(entity); }
        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
        public Type ElementType { get { return typeof(T); } }
        /// <summary>
        /// Expression and Provider come from that wrapper, so Where, Select and the like on this
        /// set run over the list in memory.
        /// </summary>
        public Expression Expression { get { return Query.Expression; } }
        public IQueryProvider Provider { get { return Query.Provider; } }
    }

    /// <summary>
    /// An IDataContext whose sets live in memory: each set property hands out one
    /// InMemoryObjectSet for the life of the context; Save counts the calls.
    /// </summary>
    public class InMemoryDataContext : RealProxy
    {
        /// <summary>
        /// Keyed by the getter's name, for example "get_Patients", with one object set per
        /// property.
        /// </summary>
        private readonly Dictionary<string, object> _sets = new Dictionary<string, object>();
        /// <summary>
        /// Public so a test that kept the state from Create(out) can check how many saves were
        /// made.
        /// </summary>
        public int Saves;

        private InMemoryDataContext() : base(typeof(IDataContext)) { }

        public static IDataContext Create(out InMemoryDataContext state)
        {
            state = new InMemoryDataContext();
            // Callers hold only the proxy, and the out parameter gives back the object whose
            // Invoke serves it.
            return (IDataContext)state.GetTransparentProxy();
        }

        public static IDataContext Create()
        {
            InMemoryDataContext state;
            return Create(out state);
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (System.Reflection.MethodInfo)call.MethodBase;
            object result = null;
            // The generic argument X of the getter's return type decides which
            // InMemoryObjectSet<X> is built.
            if (method.Name.StartsWith("get_") && method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(IObjectSet<>))
            {
                if (!_sets.TryGetValue(method.Name, out result))
                {
                    result = Activator.CreateInstance(typeof(InMemoryObjectSet<>).MakeGenericType(method.ReturnType.GetGenericArguments()));
                    _sets[method.Name] = result;
                }
            }
            else if (method.Name == "Save")
            {
                Saves++;
                // Save's return value is an empty string. Setters and any other members return
                // null.
                result = "";
            }
            // The reply has no out arguments and carries the caller's logical call context back.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
