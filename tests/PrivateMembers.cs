using System.Linq;
using System.Reflection;

namespace Vantage.Tests
{
    /// <summary>
    /// The private fields and event handlers of the add-in's forms, reached as their own controls
    /// reach them.
    /// </summary>
    public static class PrivateMembers
    {
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Private).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethods(Private).Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(o, args);
        }
    }
}
