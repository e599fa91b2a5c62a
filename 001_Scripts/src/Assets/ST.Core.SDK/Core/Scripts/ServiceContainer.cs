/*
 * Static registry holding one object per exact generic type argument; looking up a type that was
 * never added returns default(T).
 */
using System;
using System.Collections.Generic;

namespace PriveTec.Core
{
    public class ServiceContainer
    {
        private static Dictionary<Type, object> collection = new Dictionary<Type, object>();

        public static void AddService<T>(T provider)
        {
            // Keyed on T rather than the object's runtime type, and a second add with the same T
            // replaces the first.
            collection[typeof(T)] = provider;
        }

        public static T GetService<T>()
        {
            object provider = null;

            if (collection.TryGetValue(typeof(T), out provider))
            {
                return (T)provider;
            }
            else
            {
                return default(T);
            }
        }
    }
}
