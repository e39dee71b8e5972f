/*
 * Converts objects to and from JSON through one shared System.Text.Json options instance, so that
 * the IDispatchable message interface round-trips polymorphically with a "type" discriminator
 * taken from each listed class's JsonDiscriminatorAttribute. A custom resolver builds on the
 * default reflection contract: a modifier adds non-public instance fields and properties as JSON
 * members, public properties whose setter is not public get a reflection setter, and polymorphism
 * options are attached only to the IDispatchable contract. Exceptions are written as message and
 * stack trace. Every serialize and deserialize call takes the same lock, and SerializeWithEscape
 * reshapes the output into one line with doubled backslashes.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Messages;
using Dornenor.Serializers.Attributes;
using Dornenor.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;

namespace Dornenor.Serializers
{
    public partial class Serializer
    {
        /// <summary>
        /// Built once in the constructor, with all converters added before the first call; the
        /// options then cache each type's contract, so the resolver's adjustments run once per type
        /// for this instance.
        /// </summary>
        private readonly JsonSerializerOptions Options;
        /// <summary>
        /// Guards every use of Options, so serialize and deserialize calls on one Serializer run
        /// one at a time.
        /// </summary>
        private readonly object Lock = new();

        public Serializer()
        {
            // The derived-type list is built eagerly, so a listed class without
            // JsonDiscriminatorAttribute makes this constructor throw ArgumentException. With
            // IgnoreCycles, a reference back to an object still being written is emitted as null
            // instead of failing.
            Options = new()
            {
                ReferenceHandler = ReferenceHandler.IgnoreCycles,
                TypeInfoResolver = CustomTypeResolver.Create(
                    typeof(IDispatchable),
                    "type",
                    [
                        CreateJsonDerivedType(typeof(ParseCommandLineFailed)),
                        CreateJsonDerivedType(typeof(AcquireDelegatedToken)),
                        CreateJsonDerivedType(typeof(AcquireDelegatedTokenCanceled)),
                        CreateJsonDerivedType(typeof(AcquireDelegatedTokenFailed)),
                        CreateJsonDerivedType(typeof(AppCrashed)),
                        CreateJsonDerivedType(typeof(AppWindowShowed)),
                        CreateJsonDerivedType(typeof(Astray)),
                        CreateJsonDerivedType(typeof(AutoSignInDisabled)),
                        CreateJsonDerivedType(typeof(CancelUpdate)),
                        CreateJsonDerivedType(typeof(CancelUpdateFailed)),
                        CreateJsonDerivedType(typeof(Checkpoint)),
                        CreateJsonDerivedType(typeof(CheckUpdate)),
                        CreateJsonDerivedType(typeof(CheckUpdateFailed)),
                        CreateJsonDerivedType(typeof(CloseApplication)),
                        CreateJsonDerivedType(typeof(CloseApplicationInitiated)),
                        CreateJsonDerivedType(typeof(CloseApplicationSuspended)),
                        CreateJsonDerivedType(typeof(CommandLineActivated)),
                        CreateJsonDerivedType(typeof(ConnectedToGoogle)),
                        CreateJsonDerivedType(typeof(ConnectedToOneDrive)),
                        CreateJsonDerivedType(typeof(ConnectToGoogle)),
                        CreateJsonDerivedType(typeof(ConnectToGoogleFailed)),
                        CreateJsonDerivedType(typeof(ConnectToOneDrive)),
                        CreateJsonDerivedType(typeof(ConnectToOneDriveCanceled)),
                        CreateJsonDerivedType(typeof(ConnectToOneDriveFailed)),
                        CreateJsonDerivedType(typeof(CTAConsentRegistered)),
                        CreateJsonDerivedType(typeof(DelegatedTokenAcquired)),
                        CreateJsonDerivedType(typeof(DisposedWebView2Detected)),
                        CreateJsonDerivedType(typeof(FeatureFlagsRefreshed)),
                        CreateJsonDerivedType(typeof(FileActivated)),
                        CreateJsonDerivedType(typeof(FileLoaded)),
                        CreateJsonDerivedType(typeof(FilesSelectedToEdit)),
                        CreateJsonDerivedType(typeof(FirstInteractableScreenShowed)),
                        CreateJsonDerivedType(typeof(InAppReviewCancelled)),
                        CreateJsonDerivedType(typeof(InAppReviewFailed)),
                        CreateJsonDerivedType(typeof(InAppReviewSubmitted)),
                        CreateJsonDerivedType(typeof(InstallUpdate)),
                        CreateJsonDerivedType(typeof(InstallUpdateFailed)),
                        CreateJsonDerivedType(typeof(LaunchActivated)),
                        CreateJsonDerivedType(typeof(LaunchDevTool)),
                        CreateJsonDerivedType(typeof(DevToolLaunched)),
                        CreateJsonDerivedType(typeof(LaunchDevToolRejected)),
                        CreateJsonDerivedType(typeof(LaunchDevToolFailed)),
                        CreateJsonDerivedType(typeof(LaunchInAppReview)),
                        CreateJsonDerivedType(typeof(LaunchSourceDetected)),
                        CreateJsonDerivedType(typeof(LaunchUri)),
                        CreateJsonDerivedType(typeof(LaunchUriFailed)),
                        CreateJsonDerivedType(typeof(LinkedWithGoogle)),
                        CreateJsonDerivedType(typeof(LinkWithGoogle)),
                        CreateJsonDerivedType(typeof(LinkWithGoogleFailed)),
                        CreateJsonDerivedType(typeof(LoadFile)),
                        CreateJsonDerivedType(typeof(LoadFileFailed)),
                        CreateJsonDerivedType(typeof(LogHistory)),
                        CreateJsonDerivedType(typeof(MainAppLaunched)),
                        CreateJsonDerivedType(typeof(MessageActivated)),
                        CreateJsonDerivedType(typeof(Navigate)),
                        CreateJsonDerivedType(typeof(NavigateToPage)),
                        CreateJsonDerivedType(typeof(NavigateToPageSkipped)),
                        CreateJsonDerivedType(typeof(NavigateToUnderlay)),
                        CreateJsonDerivedType(typeof(NavigateToUnderlaySkipped)),
                        CreateJsonDerivedType(typeof(NewVideoActivated)),
                        CreateJsonDerivedType(typeof(PageNavigated)),
                        CreateJsonDerivedType(typeof(PageUnmounted)),
                        CreateJsonDerivedType(typeof(ProcessLaunched)),
                        CreateJsonDerivedType(typeof(ProcessTerminated)),
                        CreateJsonDerivedType(typeof(ProtocolActivated)),
                        CreateJsonDerivedType(typeof(ReadGroupPolicyFailed)),
                        CreateJsonDerivedType(typeof(ReceiveMessageFailed)),
                        CreateJsonDerivedType(typeof(RefreshFeatureFlagsTimedOut)),
                        CreateJsonDerivedType(typeof(RefreshFeatureFlagsTriggered)),
                        CreateJsonDerivedType(typeof(RegisterCTAConsent)),
                        CreateJsonDerivedType(typeof(ResidueProcessDetected)),
                        CreateJsonDerivedType(typeof(SessionEstablished)),
                        CreateJsonDerivedType(typeof(SessionTerminated)),
                        CreateJsonDerivedType(typeof(SignedIn)),
                        CreateJsonDerivedType(typeof(SignedOut)),
                        CreateJsonDerivedType(typeof(SignIn)),
                        CreateJsonDerivedType(typeof(SignInCanceled)),
                        CreateJsonDerivedType(typeof(SignInFailed)),
                        CreateJsonDerivedType(typeof(SignOut)),
                        CreateJsonDerivedType(typeof(SignOutRejected)),
                        CreateJsonDerivedType(typeof(SPOEnvironmentLoaded)),
                        CreateJsonDerivedType(typeof(UncaughtExceptionDetected)),
                        CreateJsonDerivedType(typeof(UnderlayNavigated)),
                        CreateJsonDerivedType(typeof(UnderlayUnmounted)),
                        CreateJsonDerivedType(typeof(UnmountPage)),
                        CreateJsonDerivedType(typeof(UnmountPageRejected)),
                        CreateJsonDerivedType(typeof(UnmountUnderlay)),
                        CreateJsonDerivedType(typeof(UnmountUnderlayRejected)),
                        CreateJsonDerivedType(typeof(UpdateCancelled)),
                        CreateJsonDerivedType(typeof(UpdateDetected)),
                        CreateJsonDerivedType(typeof(UpdateInstalled)),
                        CreateJsonDerivedType(typeof(UpdateNotFound)),
                        CreateJsonDerivedType(typeof(UpdateProgressChanged)),
                        CreateJsonDerivedType(typeof(UriLaunched)),
                        CreateJsonDerivedType(typeof(WebAppInitialized)),
                        CreateJsonDerivedType(typeof(WebAppNavigated)),
                        CreateJsonDerivedType(typeof(WebAppReloaded)),
                        CreateJsonDerivedType(typeof(WebAppReloadTriggered)),
                        CreateJsonDerivedType(typeof(WebView2DOMLoaded)),
                        CreateJsonDerivedType(typeof(WebView2InitFailed)),
                        CreateJsonDerivedType(typeof(WebView2InitializationStarted)),
                        CreateJsonDerivedType(typeof(WebView2Initialized)),
                        CreateJsonDerivedType(typeof(WebView2NavigationCompleted)),
                        CreateJsonDerivedType(typeof(WebView2NavigationFailed)),
                        CreateJsonDerivedType(typeof(WebView2ProcessFailed)),
                        CreateJsonDerivedType(typeof(WebView2Ready)),
                        CreateJsonDerivedType(typeof(WebView2RuntimeNotFound))
                    ])
            };

            // writes exceptions as their message and stack trace only
            Options.Converters.Add(new ExceptionConverter());

            Options.Converters.Add(new JsonStringArrayEnumConverterFactory());
        }

        /// <summary>
        /// Because obj is dynamic, overload resolution and generic type inference happen at run
        /// time on the object's actual type. A runtime type that implements IDispatchable therefore
        /// binds to the IDispatchable overload below. Any other object is serialized through its
        /// own contract, which has no discriminator.
        /// </summary>
        public string Serialize(dynamic obj)
        {
            lock (Lock)
            {
                return JsonSerializer.Serialize(value: obj, options: Options);
            }
        }

        /// <summary>
        /// Serializing as the interface selects the base-type contract, so the output carries the
        /// "type" property from the runtime class's JsonDerivedType. A class not in the list fails,
        /// because UnknownDerivedTypeHandling is FailSerialization.
        /// </summary>
        public string Serialize(IDispatchable obj)
        {
            lock (Lock)
            {
                return JsonSerializer.Serialize<IDispatchable>(value: obj, Options);
            }
        }

        /// <summary>
        /// The dynamic call routes to whichever Serialize overload fits the runtime type and takes
        /// the lock there. The regex steps run outside the lock on the returned string.
        /// </summary>
        public string SerializeWithEscape(dynamic obj)
        {
            string jsonString = Serialize(obj);

            // Each run of CR/LF characters collapses to one space, e.g. "a\r\n\nb" becomes "a b".
            jsonString = LineBreakRegex().Replace(jsonString, " ");
            // A '$' is the only special character in .NET replacement text, so @"\\" inserts two
            // literal backslashes. Every backslash is doubled: the JSON escape \n in "a\nb"
            // becomes \\n, and \" becomes \\".
            jsonString = EscapeRegex().Replace(jsonString, @"\\");

            return jsonString;
        }

        /// <summary>
        /// With T as IDispatchable, the "type" value picks the concrete class. An unrecognized
        /// value falls back to the interface itself, which cannot be instantiated. Malformed JSON
        /// surfaces as a JsonException from the library.
        /// </summary>
        public T? Deserialize<T>(string msg)
        {
            lock (Lock)
            {
                return JsonSerializer.Deserialize<T>(msg, Options);
            }
        }

        /// <summary>
        /// Whatever the attribute's Discriminator holds becomes the value written to, and matched
        /// from, the "type" property for this class.
        /// </summary>
        private static JsonDerivedType CreateJsonDerivedType(Type derivedType)
        {
            JsonDiscriminatorAttribute discriminatorAttribute = derivedType.GetCustomAttribute<JsonDiscriminatorAttribute>()
                ?? throw new ArgumentException($"{derivedType.Name} does not declare its discriminator", nameof(derivedType));

            return new JsonDerivedType(derivedType, discriminatorAttribute.Discriminator);
        }

        /// <summary>
        /// Source-generated at compile time. Static, so all instances share it.
        /// </summary>
        [GeneratedRegex(@"[\n\r]+")]
        private static partial Regex LineBreakRegex();

        [GeneratedRegex(@"\\")]
        private static partial Regex EscapeRegex();

        /// <summary>
        /// A JsonConverter&lt;T&gt; matches by the type being converted, so it is chosen for
        /// members declared as Exception; the output drops the exception's type, inner exceptions
        /// and Data.
        /// </summary>
        private sealed class ExceptionConverter : JsonConverter<Exception>
        {
            /// <summary>
            /// Exceptions are write-only: reading JSON into an Exception-typed member throws.
            /// </summary>
            public override Exception Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => throw new NotSupportedException();

            public override void Write(Utf8JsonWriter writer, Exception value, JsonSerializerOptions options)
            {
                if (value is null)
                {
                    return;
                }

                writer.WriteStartObject();
                writer.WriteString("Message", value.Message);
                // An exception that was never thrown has a null StackTrace, which WriteString
                // emits as a JSON null.
                writer.WriteString("StackTrace", value.StackTrace);
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Extends the reflection-based resolver with three adjustments applied in a fixed order
        /// for each contract it builds.
        /// </summary>
        private sealed class CustomTypeResolver : DefaultJsonTypeInfoResolver
        {
            public CustomTypeResolver(
                Type baseType,
                string discriminator,
                IEnumerable<JsonDerivedType> derivedTypes)
            {
                BaseType = baseType;

                Discriminator = discriminator;

                DerivedTypes = derivedTypes;
            }

            /// <summary>
            /// Modifiers run inside base.GetTypeInfo after the default contract is built, so
            /// GetTypeInfo's later steps already see the non-public members this adds.
            /// </summary>
            public static CustomTypeResolver Create(
                Type baseType,
                string discriminator,
                IEnumerable<JsonDerivedType> derivedTypes) => new(baseType, discriminator, derivedTypes)
                {
                    Modifiers = { NonPublicMembersModifier }
                };

            private Type BaseType { get; }

            private string Discriminator { get; }

            /// <summary>
            /// Kept as given and enumerated again each time the base-type contract is built.
            /// </summary>
            private IEnumerable<JsonDerivedType> DerivedTypes { get; }

            /// <summary>
            /// Order matters: the base call (with the modifier) produces the full property list
            /// before setters are patched and before polymorphism is attached.
            /// </summary>
            public override JsonTypeInfo GetTypeInfo(Type type, JsonSerializerOptions options)
            {
                JsonTypeInfo jsonTypeInfo = base.GetTypeInfo(type, options);

                // set a setter if the public property has no setter but the private property has
                SetPrivateSetterOnPublicProperties(jsonTypeInfo);

                // set the options of the polymorphic type deserialization
                SetPolymorphismOptions(jsonTypeInfo);

                return jsonTypeInfo;
            }

            /// <summary>
            /// The default resolver leaves Set null for a public property whose setter is not
            /// public. For `public string Name { get; private set; }`, the loop finds the
            /// PropertyInfo with the same CLR name and type. CanWrite is true because a private
            /// setter exists, so deserialization calls that setter by reflection. A get-only `{
            /// get; }` has CanWrite false and stays unset.
            /// </summary>
            private static void SetPrivateSetterOnPublicProperties(JsonTypeInfo jsonTypeInfo)
            {
                // Only object contracts have properties to patch; primitives, collections and
                // dictionaries pass through unchanged.
                if (jsonTypeInfo.Kind != JsonTypeInfoKind.Object)
                {
                    return;
                }

                // Fetched once per type rather than once per JSON property.
                PropertyInfo[] publicProperties = jsonTypeInfo.Type
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance);

                foreach (JsonPropertyInfo jsonPropertyInfo in jsonTypeInfo.Properties)
                {
                    // if it has a setter, it can deserialized with the default serializer
                    if (jsonPropertyInfo.Set is not null)
                    {
                        continue;
                    }

                    // find the public property
                    PropertyInfo? publicProperty = publicProperties.FirstOrDefault(publicProperty =>
                        jsonPropertyInfo.AttributeProvider is PropertyInfo attributeProperty
                        && publicProperty.PropertyType == attributeProperty.PropertyType
                        && string.Equals(publicProperty.Name, attributeProperty.Name, StringComparison.Ordinal));

                    // if doesn't have a setter or ignored, skip
                    if (publicProperty is null
                        || publicProperty.IsDefined(typeof(JsonIgnoreAttribute), false)
                        || !publicProperty.CanWrite)
                    {
                        continue;
                    }

                    // set the setter of the private property with that of the public property
                    jsonPropertyInfo.Set = publicProperty.SetValue;
                }
            }

            /// <summary>
            /// Only the exact base type gets polymorphism. Contracts for the concrete message
            /// classes stay plain, so serializing one under its own type writes no "type" property.
            /// </summary>
            private void SetPolymorphismOptions(JsonTypeInfo jsonTypeInfo)
            {
                // if the type is base type
                if (jsonTypeInfo.Type != BaseType)
                {
                    return;
                }

                // set options of the polymorphic type deserialization
                jsonTypeInfo.PolymorphismOptions = new JsonPolymorphismOptions
                {
                    TypeDiscriminatorPropertyName = Discriminator,
                    IgnoreUnrecognizedTypeDiscriminators = true,
                    UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization,
                };

                // set all the derived types
                foreach (JsonDerivedType derivedType in DerivedTypes)
                {
                    jsonTypeInfo.PolymorphismOptions.DerivedTypes.Add(derivedType);
                }
            }

            /// <summary>
            /// Turns each non-public instance field and property into a JSON member. Reflection
            /// with these flags returns protected and internal members inherited from base classes,
            /// but not private members declared on a base class.
            /// </summary>
            public static void NonPublicMembersModifier(JsonTypeInfo jsonTypeInfo)
            {
                if (jsonTypeInfo.Kind != JsonTypeInfoKind.Object)
                {
                    return;
                }

                // add the fields and properties that are non public
                foreach (FieldInfo field in jsonTypeInfo.Type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // Compiler-generated fields include auto-property backing fields. Skipping
                    // them stops each auto-property from appearing twice, once under its name and
                    // once under its backing field.
                    if (field.IsDefined(typeof(CompilerGeneratedAttribute), false) || field.IsDefined(typeof(JsonIgnoreAttribute), false))
                    {
                        continue;
                    }

                    // The name comes from JsonPropertyNameAttribute if present, otherwise the CLR
                    // name unchanged, e.g. a field `_count` is written as "_count".
                    JsonPropertyInfo jsonPropertyInfo = jsonTypeInfo.CreateJsonPropertyInfo(field.FieldType,
                        field.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? field.Name);

                    // Fields are always both written and read back, through reflection on this
                    // instance.
                    jsonPropertyInfo.Get = field.GetValue;
                    jsonPropertyInfo.Set = field.SetValue;

                    jsonTypeInfo.Properties.Add(jsonPropertyInfo);
                }

                foreach (PropertyInfo property in jsonTypeInfo.Type.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // The same exclusions as for fields: compiler-generated members and members
                    // marked JsonIgnore are not exposed.
                    if (property.IsDefined(typeof(CompilerGeneratedAttribute), false) || property.IsDefined(typeof(JsonIgnoreAttribute), false))
                    {
                        continue;
                    }

                    JsonPropertyInfo jsonPropertyInfo = jsonTypeInfo.CreateJsonPropertyInfo(property.PropertyType,
                        property.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? property.Name);

                    jsonPropertyInfo.Get = property.GetValue;
                    // A getter-only property is written but not read back.
                    jsonPropertyInfo.Set = property.CanWrite ? property.SetValue : null;

                    jsonTypeInfo.Properties.Add(jsonPropertyInfo);
                }
            }
        }
    }
}
