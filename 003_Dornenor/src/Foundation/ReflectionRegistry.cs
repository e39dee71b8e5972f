/*
 * Scans the types of the assembly that holds this class and derives cached views from them. These
 * are concrete classes, route key to view model mappings from RouteAttribute, message type to
 * handler types, and serializable and dispatchable types. Each property computes its result on
 * first read, stores it in a static field and returns the stored value on later reads. The views
 * built with Where are stored as deferred LINQ queries, so their filters run again over the cached
 * type array each time they are enumerated.
 */
using Dornenor.ViewModels.Attributes;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Contracts.ViewModels.RouteKeys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dornenor.Contracts.Serializers;
using Dornenor.Loggers.Entities;

namespace Dornenor.Foundation
{
    public static class ReflectionRegistry
    {
        private static IEnumerable<Type>? allTypes;

        private static IEnumerable<Type>? allConcreteTypes;

        private static IReadOnlyDictionary<Type, (Type ViewModelType, RouteAttribute Attribute)>? allRouteTypes;

        private static IReadOnlyDictionary<Type, IEnumerable<Type>>? allHandlerTypes;

        private static IEnumerable<Type>? allSerializableTypes;

        private static IEnumerable<Type>? allDispatchableTypes;

        public static IEnumerable<Type> AllTypes
        {
            get
            {
                if (allTypes is null)
                {
                    try
                    {
                        // GetTypes throws ReflectionTypeLoadException when some types fail to
                        // load; the catch keeps the ones that did load.
                        allTypes = typeof(ReflectionRegistry).Assembly.GetTypes(); // We only care about our assembly, which is the .exe
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        // e.Types holds null for every type that failed to load, so those entries
                        // are filtered out.
                        allTypes = e.Types.Where(t => t != null).ToArray();
                    }
                }
                return allTypes;
            }
        }

        public static IEnumerable<Type> AllConcreteTypes
        {
            get
            {
                // The stored value is a query rather than a list, so the IsClass and IsAbstract
                // filter runs again on each enumeration.
                allConcreteTypes ??= AllTypes.Where(p => p.IsClass && !p.IsAbstract);
                return allConcreteTypes;
            }
        }

        public static IReadOnlyDictionary<Type, (Type ViewModelType, RouteAttribute Attribute)> AllRouteTypes
        {
            get
            {
                // Only route keys that are non-abstract classes implementing IRouteKey or
                // IComponentRouteKey<> are kept, and the rest are dropped silently. Dictionary.Add
                // throws if two view models name the same route key type, so the first read of
                // this property would fail.
                allRouteTypes ??= AllConcreteTypes.Where(p => p.IsDefined(typeof(RouteAttribute))).Aggregate(new Dictionary<Type, (Type ViewModelType, RouteAttribute Attribute)>(), (acc, p) =>
                {
                    RouteAttribute attribute = p.GetCustomAttribute<RouteAttribute>();
                    if (attribute == null)
                    {
                        return acc;
                    }

                    if (!attribute.RouteKeyType.IsClass || attribute.RouteKeyType.IsAbstract)
                    {
                        return acc;
                    }

                    // For the generic interface, GetInterface matches by its arity-suffixed name,
                    // such as IComponentRouteKey`1, so any closed form of it counts.
                    if (attribute.RouteKeyType.GetInterface(nameof(IRouteKey)) == null && attribute.RouteKeyType.GetInterface(typeof(IComponentRouteKey<>).Name) == null)
                    {
                        return acc;
                    }

                    acc.Add(attribute.RouteKeyType, (p, attribute));

                    return acc;
                });

                return allRouteTypes;
            }
        }

        public static IReadOnlyDictionary<Type, IEnumerable<Type>> AllHandlerTypes
        {
            get
            {
                // Groups handler classes by message type. For example, classes A and B that both
                // implement IHandler<SignIn> give SignIn -> [A, B]. GetInterface by name throws
                // AmbiguousMatchException when one class implements IHandler<> for two message
                // types.
                allHandlerTypes ??= AllConcreteTypes.Aggregate(new Dictionary<Type, List<Type>>(), (acc, s) =>
                {
                    Type handlerInterface = s.GetInterface(typeof(IHandler<>).Name);

                    if (handlerInterface == null)
                    {
                        return acc;
                    }

                    // IHandler<> has one generic argument, which is the message type used as the
                    // key.
                    Type messageType = handlerInterface.GetGenericArguments().FirstOrDefault();

                    if (messageType == null)
                    {
                        return acc;
                    }

                    if (!acc.TryGetValue(messageType, out List<Type> result))
                    {
                        result = new();
                        acc.Add(messageType, result);
                    }

                    result.Add(s);

                    return acc;
                }).ToDictionary(item => item.Key, item => item.Value.AsEnumerable());

                return allHandlerTypes;
            }
        }

        public static IEnumerable<Type> AllSerializableTypes
        {
            get
            {
                if (allSerializableTypes is null)
                {
                    // Concrete classes assignable to ISerializable; the query is deferred like the
                    // others.
                    allSerializableTypes = AllConcreteTypes.Where(p => typeof(ISerializable).IsAssignableFrom(p));

                    // the DispatchableTrace class implements ISerializable but resides in Dornenor.Loggers
                    // adding it explicitly to be used in serialization and deserialization when calling the JsonValue.Create and jsonValue.GetValue methods
                    allSerializableTypes = allSerializableTypes.Append(typeof(DispatchableTrace));
                }
                return allSerializableTypes;
            }
        }

        public static IEnumerable<Type> AllDispatchableTypes
        {
            get
            {
                // A cached query is returned as is and re-filters AllConcreteTypes when
                // enumerated.
                if (allDispatchableTypes != null)
                {
                    return allDispatchableTypes;
                }

                allDispatchableTypes = AllConcreteTypes.Where(p => typeof(IDispatchable).IsAssignableFrom(p));

                return allDispatchableTypes;
            }
        }
    }
}
