using System;
using System.Reflection;
using System.Globalization;

namespace nortero.Patterns
{
    /// <summary>
    /// Class for the Singleton-Pattern.
    /// Writes at abstract class, so only classes inherited from this class can
    /// have a private constructor. The only constructor will be called for the instance,
    /// which will be only in this base class allocated.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class Singleton<T> where T : class
    {
        /// <summary>
        /// Derived classes must declare a non-public parameterless constructor, because Factory
        /// creates the instance only through that one.
        /// </summary>
        protected Singleton()
        {
        }

        public static T GetInstance()
        {
            return Factory.GetInstance();
        }

        private class Factory
        {
            private static object syncRoot = new Object();
            /// <summary>
            /// The field is volatile so that the unlocked first check sees a fully constructed
            /// instance.
            /// </summary>
            private static volatile T instance = null;

            public static T GetInstance()
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops a second creation when two threads race.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            try
                            {
                                // Uses reflection to reach the private constructor, which a new()
                                // constraint could not call.
                                instance = (T)typeof(T).InvokeMember(
                                    typeof(T).Name,
                                    BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.NonPublic,
                                    null,
                                    null,
                                    null,
                                    CultureInfo.InvariantCulture);
                            }
                            catch (MissingMethodException)
                            {
                                // Only a missing non-public constructor is translated. An
                                // exception thrown inside the constructor itself propagates as
                                // TargetInvocationException.
                                throw new FormatException("Klasse hat keinen nicht öffentlichen Konstruktor!");
                            }
                        }
                    }
                }
                return instance;
            }
        }
    }
}
