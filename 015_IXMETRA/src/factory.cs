using System;
using System.Collections.Generic;

namespace IXMETRA
{
    /// An object responsible for constructing object instances of a given class and assignment namespace.
    public interface IFactory
    {
        object Create();
    }

    /// Specialized version with the type already known.
    public interface IFactory<T> : IFactory
    {
        new T Create();
    }

    /// Generic implementation - handed a class constructor for the requested type.
    public class CreatorFactory<T> : IFactory<T>
    {
        // Construct from a creator.
        public CreatorFactory(Creator<T> _creator)
        {
            this.creator = _creator;
        }

        // Create the object by delegating to creator.
        public T Create()
        {
            return this.creator();
        }
        object IFactory.Create()
        {
            return this.creator();
        }

        // Data.
        private Creator<T> creator;
    }

    /// Reflection based version for when a default constructor is all that we need.
    public class NewFactory<T> : IFactory<T> where T : new()
    {
        /// Create a default object.
        public T Create()
        {
            return new T();
        }

        object IFactory.Create()
        {
            return new T();
        }
    }

    /// Class which allows us to go and create objects of given classes.
    public class Factory
    {
        // Construct empty.
        public Factory()
        {
            this.factories = new Dictionary<Type, IFactory>();
        }

        /// Add a factory to this namespace.
        public void Add<T>(IFactory<T> factory)
        {
            // Dictionary.Add throws if the same type is registered twice.
            this.factories.Add(typeof(T), factory);
        }

        /// Create an object of a given kind.
        public T Create<T>()
        {
            // An unregistered type gives null, and casting null to a value type throws.
            return (T)this.Create(typeof(T));
        }

        /// Find a creator factory for a given class.
        public IFactory<T> Find<T>()
        {
            // Try and fetch a creator.
            IFactory fact;
            if (this.factories.TryGetValue(typeof(T), out fact) == false)
            {
                return null;
            }

            // Cast it for the user, return null if it fails.
            return fact as IFactory<T>;
        }

        /// Object based access to factories and creation.
        public object Create(Type type)
        {
            IFactory classFactory;
            if (this.factories.TryGetValue(type, out classFactory))
            {
                return classFactory.Create();       // Virtual function call will take care to call the real one.
            }
            else
            {
                return null;
            }
        }

        /// The default factory.
        private static Factory Default = new Factory();          // Statically create one of these things for us.

        /// Add to default factory.
        public static void AddToDefault<T>(IFactory<T> factory)
        {
            Factory.Default.Add<T>(factory);
        }

        /// Find a creator factory for a given class in the default factory.
        public static IFactory<T> FindDefault<T>()
        {
            return Factory.Default.Find<T>();
        }

        /// Create an object of a given kind using the default factory.
        public static T DefaultCreate<T>()
        {
            return Factory.Default.Create<T>();
        }

        // Data.
        private Dictionary<Type, IFactory> factories;
    }
}
