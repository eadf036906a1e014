/*
 * Supplies System.Text.Json metadata and direct writers for BatchSummary, ItemBatch, EntryHolder,
 * KeyedValue and ActiveSession, plus a cached accessor for ClientStatus. Each public accessor asks
 * Options.GetTypeInfo for its type once and keeps the result in its backing field. Each Build
 * method first tries TryCreateValueInfo. If that gives nothing, it assembles object metadata from
 * three parts: a property array, a constructor-parameter array and a creator lambda that fills the
 * object's init members from an args array in Position order. The Serialize methods write the same
 * shapes by hand and share SerializeItem for every nested KeyedValue.
 */
namespace App.Serialization {
    using System;
    using System.Buffers;
    using System.Buffers.Text;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Diagnostics.CodeAnalysis;
    using System.Numerics;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Nodes;
    using System.Text.Json.Schema;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using System.Text.Unicode;
    
    // The JsonSerializable list names the root types this context answers for. KeyedValue is not
    // in the list, yet it has its own builder, property array, writer and cached accessor below,
    // because BatchSummary and EntryHolder both hold one.
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.EmptyModel))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(TransferRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::NamedValue))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(EntryHolder))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::BatchSummary))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ConfigRecord))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.ClientStatus))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.ActiveSession))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.IdOnly))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.Manifest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.InfoRecord))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.Document))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.EntryRecord))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.ItemBatch))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Report))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::App.Models.EntryBatch))]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.504")]
    internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver {
        // Builds the three property descriptions for BatchSummary: Key, Label and Active, in slots
        // 0 to 2. These slots line up with Positions 0 to 2 in RecordConstructorParameters. Key
        // and Label are required and non-nullable. Active carries WhenWritingDefault and sets no
        // required or nullability flags, so it is handled differently from its two siblings.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateRecordProperties3(global::System.Text.Json.JsonSerializerOptions options) {
            // The array length must match the number of slots filled below. Adding a property
            // without growing it throws IndexOutOfRangeException when the array is built.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            
            // The Getter and Setter cast the untyped object to BatchSummary. The "value!" only
            // silences the nullable warning and adds no runtime null check. Converter null means
            // the converter for KeyedValue comes from the options.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::App.Models.KeyedValue> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::App.Models.KeyedValue>() {
                // PropertyName is the member name, and JsonPropertyName is the name read and
                // written in JSON. The PropertyName call here is the same one used for the
                // matching parameter Name in RecordConstructorParameters, which keeps property and
                // parameter paired during deserialization.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BatchSummary),
                Converter = null,
                Getter = static obj => ((global::BatchSummary)obj).Key,
                Setter = static (obj, value) => ((global::BatchSummary)obj).Key = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString1(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString550(),
                AttributeProviderFactory = static () => typeof(global::BatchSummary).GetProperty(nameof(global::BatchSummary.Key), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // CreatePropertyInfo binds the description to these options. The flags below can only
            // be set on the resulting JsonPropertyInfo, which is why they follow the call.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Marked required, so deserializing a JSON object that lacks this member fails with a
            // JsonException instead of leaving Key unset.
            properties[0].IsRequired = true;
            // The nullability flags take effect only when the options enable
            // RespectNullableAnnotations. In that case, reading a null Key from JSON, or writing
            // an object whose Key is null, throws. Otherwise they change nothing.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
        
            // Label is a string with the same required and non-nullable settings as Key, so a JSON
            // null for it is only rejected when nullable annotations are respected.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BatchSummary),
                Converter = null,
                Getter = static obj => ((global::BatchSummary)obj).Label,
                Setter = static (obj, value) => ((global::BatchSummary)obj).Label = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString610(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString611(),
                AttributeProviderFactory = static () => typeof(global::BatchSummary).GetProperty(nameof(global::BatchSummary.Label), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // Slot 1 must stay Label, matching Position 1 in RecordConstructorParameters.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
        
            // Active is a bool with WhenWritingDefault, so the metadata path leaves it out
            // whenever it is false. SerializeRecord makes the same choice by hand, and the two
            // must agree.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::BatchSummary),
                Converter = null,
                Getter = static obj => ((global::BatchSummary)obj).Active,
                Setter = static (obj, value) => ((global::BatchSummary)obj).Active = value!,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString616(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString617(),
                AttributeProviderFactory = static () => typeof(global::BatchSummary).GetProperty(nameof(global::BatchSummary.Active), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // No IsRequired is set here, so Active, unlike Key and Label, is not marked required.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            // The filled array is returned to whoever invoked this method. Nothing here caches it.
            return properties;
        }
        
        // Writes a BatchSummary directly, without walking the property array. A null summary
        // becomes JSON null. Otherwise it writes an object with Key as a nested object, Label as a
        // string, and Active only when true. Example: Key {Id 7, Label "a"}, Label "b", Active
        // false gives an object with just the key and label members.
        private void SerializeRecord(global::System.Text.Json.Utf8JsonWriter writer, global::BatchSummary value) {
            if (value == null) { 
                writer.WriteNullValue();
                return;
            }
        
            // Start and end calls must stay balanced, or Utf8JsonWriter throws on the next write
            // or leaves invalid JSON.
            writer.WriteStartObject();
            // The name is written first and SerializeItem then supplies the value. A null Key
            // therefore comes out as the name followed by JSON null.
            writer.WritePropertyName(PropName_Key);
            this.SerializeItem(writer, value.Key);
            // WriteString with a null Label writes JSON null rather than an empty string.
            writer.WriteString(PropName_Label, value.Label);
            // Active is read once into a local so that the test and the write use the same value.
            bool __value_Active = value.Active;
            // This compares with default(bool), which is false, so only true is written. For
            // Active true, the member appears with true. For false, it is skipped entirely,
            // matching WhenWritingDefault on the metadata path.
            if (global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(default, __value_Active) == false) { 
                writer.WriteBoolean(PropName_Active, __value_Active);
            }
        
            // Closes the object opened above. Every non-null path reaches this line.
            writer.WriteEndObject();
        }
        
        // Describes the BatchSummary members that deserialization fills through the creator's args
        // array. Position is the index into args, and IsMemberInitializer true means each value is
        // assigned as an init member rather than passed to a real constructor parameter. Name must
        // equal the matching PropertyName so the reader can place each JSON member in the right
        // slot.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] RecordConstructorParameters() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                Name = global::App.Metadata.StringResources.CachedString1(),
                ParameterType = typeof(global::App.Models.KeyedValue),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                Name = global::App.Metadata.StringResources.CachedString610(),
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                // Active is listed here even though its property is not required, so the creator
                // always receives a bool at args[2].
                Name = global::App.Metadata.StringResources.CachedString616(),
                ParameterType = typeof(bool),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        
        // Fetches the ItemBatch metadata through Options.GetTypeInfo on first use and keeps it in
        // the backing field. The cast throws InvalidCastException if the options resolve ItemBatch
        // to anything other than JsonTypeInfo<ItemBatch>. With "??" and no lock, two threads
        // reading first at the same time can both fetch and both store.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ItemBatch> BatchTypeInfo {
            get => field ?? (field = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ItemBatch>)Options.GetTypeInfo(typeof(global::App.Models.ItemBatch)));
        }
        
        // Builds the ItemBatch metadata. An info from TryCreateValueInfo is used as is. Otherwise
        // object metadata is assembled from CreateBatchProperties2, BatchConstructorParameters, a
        // creator lambda and SerializeBatch. Both routes end with this context set as the
        // originating resolver.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ItemBatch> BuildBatchTypeInfo(global::System.Text.Json.JsonSerializerOptions options) {
            // When TryCreateValueInfo returns true, the object metadata block is skipped entirely,
            // and its creator and SerializeBatch are not attached.
            if (!TryCreateValueInfo<global::App.Models.ItemBatch>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ItemBatch> jsonTypeInfo)) {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::App.Models.ItemBatch> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::App.Models.ItemBatch>
                {
                    // With ObjectCreator null, reading goes through the parameterized creator. The
                    // reader collects values into args and then builds the batch with an object
                    // initializer, casting args[0] to IReadOnlyList<Country>. A value of another
                    // type would throw InvalidCastException here.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::App.Models.ItemBatch(){ Items = (global::System.Collections.Generic.IReadOnlyList<global::App.Models.Country>)args[0] },
                    PropertyMetadataInitializer = _ => global::App.Serialization.AppJsonContext.CreateBatchProperties2(options),
                    ConstructorParameterMetadataInitializer = global::App.Serialization.AppJsonContext.BatchConstructorParameters,
                    ConstructorAttributeProviderFactory = static () => typeof(global::App.Models.ItemBatch).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = this.SerializeBatch,
                };
                // CreateObjectInfo receives the property and parameter builders as delegates, not
                // as finished arrays. The property lambda captures options and ignores its own
                // argument.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::App.Models.ItemBatch>(options, objectInfo);
                // NumberHandling null leaves number handling to whatever the options specify.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both routes, so the returned info always records this context as the resolver
            // that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Describes the single Items property of ItemBatch. It is required and non-nullable, and
        // slot 0 matches Position 0 in BatchConstructorParameters.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateBatchProperties2(global::System.Text.Json.JsonSerializerOptions options) {
            // Sized for exactly one property.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];
            
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::App.Models.Country>> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.IReadOnlyList<global::App.Models.Country>>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.ItemBatch),
                Converter = null,
                Getter = static obj => ((global::App.Models.ItemBatch)obj).Items,
                Setter = static (obj, value) => ((global::App.Models.ItemBatch)obj).Items = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString41(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString618(),
                AttributeProviderFactory = static () => typeof(global::App.Models.ItemBatch).GetProperty(nameof(global::App.Models.ItemBatch.Items), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // A JSON batch without the Items member fails to deserialize rather than producing a
            // batch with no list.
            properties[0].IsRequired = true;
            // Under RespectNullableAnnotations, a null Items list is rejected on both read and
            // write.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            // Returns the one-element array for the metadata path.
            return properties;
        }
        
        // Writes an ItemBatch directly. A null batch becomes JSON null. Otherwise it writes one
        // object whose only member is Items, with the list written by WriteItemList.
        private void SerializeBatch(global::System.Text.Json.Utf8JsonWriter writer, global::App.Models.ItemBatch value) {
            if (value == null) { 
                writer.WriteNullValue();
                return;
            }
        
            writer.WriteStartObject();
            // The name goes first and WriteItemList writes the value, so the list must produce
            // exactly one JSON value.
            writer.WritePropertyName(PropName_Items);
            this.WriteItemList(writer, value.Items);
        
            // Closes the object opened above.
            writer.WriteEndObject();
        }
        
        // The single args slot the ItemBatch creator reads. Its Name reuses the PropertyName call
        // from CreateBatchProperties2 so the Items member binds to Position 0.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] BatchConstructorParameters() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                Name = global::App.Metadata.StringResources.CachedString41(),
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::App.Models.Country>),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        
        // Same cache-on-first-read pattern as BatchTypeInfo, applied to EntryHolder.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<EntryHolder> WrapperTypeInfo2 {
            get => field ?? (field = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<EntryHolder>)Options.GetTypeInfo(typeof(EntryHolder)));
        }
        
        // Builds EntryHolder metadata along the same two routes as BuildBatchTypeInfo. The holder
        // has one member, Key, of type KeyedValue.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<EntryHolder> BuildWrapperTypeInfo(global::System.Text.Json.JsonSerializerOptions options) {
            // An info from TryCreateValueInfo replaces the whole object description below,
            // including SerializeWrapper.
            if (!TryCreateValueInfo<EntryHolder>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<EntryHolder> jsonTypeInfo)) {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<EntryHolder> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<EntryHolder>
                {
                    // There is no parameterless creation path. The creator sets Key from args[0],
                    // so the parameter list below must keep Key at Position 0.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new EntryHolder(){ Key = (global::App.Models.KeyedValue)args[0] },
                    PropertyMetadataInitializer = _ => global::App.Serialization.AppJsonContext.CreateWrapperProperties(options),
                    ConstructorParameterMetadataInitializer = global::App.Serialization.AppJsonContext.WrapperConstructorParameters,
                    ConstructorAttributeProviderFactory = static () => typeof(EntryHolder).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = this.SerializeWrapper,
                };
                // Combines the property and parameter delegates with the writer into the final
                // EntryHolder metadata.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<EntryHolder>(options, objectInfo);
                // Number handling falls back to the options.
                jsonTypeInfo.NumberHandling = null;
            }
            // Records this context as the origin of whichever info is returned.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Describes EntryHolder's Key. It mirrors the Key entry in CreateRecordProperties3, using
        // the same names and flags, with only DeclaringType and the casts changed.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateWrapperProperties(global::System.Text.Json.JsonSerializerOptions options) {
            // One slot, for Key.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];
            
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::App.Models.KeyedValue> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::App.Models.KeyedValue>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(EntryHolder),
                Converter = null,
                Getter = static obj => ((EntryHolder)obj).Key,
                Setter = static (obj, value) => ((EntryHolder)obj).Key = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString1(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString550(),
                AttributeProviderFactory = static () => typeof(EntryHolder).GetProperty(nameof(EntryHolder.Key), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // Binds the Key description to these options before its flags are set.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Deserializing a holder without the key member throws a JsonException.
            properties[0].IsRequired = true;
            // These only bite when nullable annotations are respected, and then a null Key is
            // refused.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            // Returns the single-property array.
            return properties;
        }
        
        // Writes an EntryHolder directly. A null holder becomes JSON null. Otherwise it writes an
        // object with one member, Key, written through SerializeItem. A null Key is written as
        // JSON null inside the object.
        private void SerializeWrapper(global::System.Text.Json.Utf8JsonWriter writer, EntryHolder value) {
            if (value == null) { 
                writer.WriteNullValue();
                return;
            }
        
            // Must pair with the end-object write below.
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_Key);
            // The nested value is written by SerializeItem, the same writer used for KeyedValue on
            // its own.
            this.SerializeItem(writer, value.Key);
        
            // Closes the holder object.
            writer.WriteEndObject();
        }
        
        // The single args slot for EntryHolder. Its Name uses the same call as the Key
        // PropertyName so the JSON member lands at Position 0.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] WrapperConstructorParameters() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                Name = global::App.Metadata.StringResources.CachedString1(),
                ParameterType = typeof(global::App.Models.KeyedValue),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        
        // Same first-read caching as the other accessors, for KeyedValue.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.KeyedValue> ItemTypeInfo3 {
            get => field ?? (field = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.KeyedValue>)Options.GetTypeInfo(typeof(global::App.Models.KeyedValue)));
        }
        
        // Builds KeyedValue metadata along the shared two-route pattern. SerializeItem is attached
        // as its writer, and the BatchSummary and EntryHolder writers also call it for their
        // nested keys.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.KeyedValue> BuildItemTypeInfo(global::System.Text.Json.JsonSerializerOptions options) {
            if (!TryCreateValueInfo<global::App.Models.KeyedValue>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.KeyedValue> jsonTypeInfo)) {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::App.Models.KeyedValue> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::App.Models.KeyedValue>
                {
                    // The creator unboxes args[0] to long and casts args[1] to string. The order
                    // must match ItemConstructorParameters: Id at 0, Label at 1.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::App.Models.KeyedValue(){ Id = (long)args[0], Label = (string)args[1] },
                    PropertyMetadataInitializer = _ => global::App.Serialization.AppJsonContext.CreateItemProperties3(options),
                    ConstructorParameterMetadataInitializer = global::App.Serialization.AppJsonContext.ItemConstructorParameters,
                    ConstructorAttributeProviderFactory = static () => typeof(global::App.Models.KeyedValue).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = this.SerializeItem,
                };
                // Produces the KeyedValue object info from the pieces above.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::App.Models.KeyedValue>(options, objectInfo);
                // Number handling for Id comes from the options.
                jsonTypeInfo.NumberHandling = null;
            }
            // Set on both routes.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Describes KeyedValue's two members, Id and Label, in slots 0 and 1. Both are required.
        // Only Label sets nullability flags, since Id is a long and cannot be null.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateItemProperties3(global::System.Text.Json.JsonSerializerOptions options) {
            // Two slots, one for Id and one for Label.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            
            // Id is a long, so this Setter's "value!" has no effect. Converter null lets the
            // options choose the long converter.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.KeyedValue),
                Converter = null,
                Getter = static obj => ((global::App.Models.KeyedValue)obj).Id,
                Setter = static (obj, value) => ((global::App.Models.KeyedValue)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString541(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString533(),
                AttributeProviderFactory = static () => typeof(global::App.Models.KeyedValue).GetProperty(nameof(global::App.Models.KeyedValue.Id), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // Creates the Id property bound to these options.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // JSON without the id member fails to deserialize.
            properties[0].IsRequired = true;
        
            // Label is a string, required and non-nullable under RespectNullableAnnotations.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.KeyedValue),
                Converter = null,
                Getter = static obj => ((global::App.Models.KeyedValue)obj).Label,
                Setter = static (obj, value) => ((global::App.Models.KeyedValue)obj).Label = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString619(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString620(),
                AttributeProviderFactory = static () => typeof(global::App.Models.KeyedValue).GetProperty(nameof(global::App.Models.KeyedValue.Label), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // Creates the Label property. It must stay in slot 1, matching Position 1.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // JSON without the label member fails to deserialize.
            properties[1].IsRequired = true;
            // A null Label is rejected in both directions only when nullable annotations are
            // respected.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            // Returns both property descriptions.
            return properties;
        }
        
        // Writes a KeyedValue directly, and is shared with the two outer writers. A null value
        // becomes JSON null. Otherwise it always writes both members. Example: Id 42 with a null
        // Label gives an object holding the number 42 and a null label.
        private void SerializeItem(global::System.Text.Json.Utf8JsonWriter writer, global::App.Models.KeyedValue value) {
            if (value == null) { 
                writer.WriteNullValue();
                return;
            }
        
            // Opens the object closed at the end of the method.
            writer.WriteStartObject();
            // Id is written unconditionally, so 0 is written rather than skipped.
            writer.WriteNumber(PropName_Id, value.Id);
            // A null Label is written as JSON null.
            writer.WriteString(PropName_ValueLabel, value.Label);
            // Closes the object.
            writer.WriteEndObject();
        }
        
        // The two args slots for the KeyedValue creator. Each Name matches the PropertyName of the
        // same member, and each Position matches the args index the creator reads.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ItemConstructorParameters() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                // Id, a long at Position 0, which the creator unboxes from args[0].
                Name = global::App.Metadata.StringResources.CachedString541(),
                ParameterType = typeof(long),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                // Label, a string at Position 1.
                Name = global::App.Metadata.StringResources.CachedString619(),
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        
        // Same first-read caching, for ActiveSession.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ActiveSession> CounterTypeInfo {
            get => field ?? (field = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ActiveSession>)Options.GetTypeInfo(typeof(global::App.Models.ActiveSession)));
        }
        
        // Builds ActiveSession metadata along the shared pattern, with three long members and
        // SerializeCounters as the writer.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ActiveSession> BuildCounterTypeInfo(global::System.Text.Json.JsonSerializerOptions options) {
            // An info from TryCreateValueInfo takes precedence over the description below.
            if (!TryCreateValueInfo<global::App.Models.ActiveSession>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ActiveSession> jsonTypeInfo)) {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::App.Models.ActiveSession> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::App.Models.ActiveSession>
                {
                    // Reading goes through the creator, which unboxes args[0], args[1] and args[2]
                    // into Start, End and Step in that order.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::App.Models.ActiveSession(){ Start = (long)args[0], End = (long)args[1], Step = (long)args[2] },
                    PropertyMetadataInitializer = _ => global::App.Serialization.AppJsonContext.CreateCounterProperties(options),
                    ConstructorParameterMetadataInitializer = global::App.Serialization.AppJsonContext.CounterConstructorParameters,
                    ConstructorAttributeProviderFactory = static () => typeof(global::App.Models.ActiveSession).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = this.SerializeCounters,
                };
                // Produces the ActiveSession object info.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::App.Models.ActiveSession>(options, objectInfo);
                // Number handling is left to the options.
                jsonTypeInfo.NumberHandling = null;
            }
            // Records this context as the originating resolver on both routes.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Describes ActiveSession's Start, End and Step, in slots 0 to 2. All three are required.
        // No nullability flags are set, since longs cannot be null.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CreateCounterProperties(global::System.Text.Json.JsonSerializerOptions options) {
            // Three slots, matching Positions 0 to 2 in CounterConstructorParameters.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            
            // Start is a long, so its Setter needs no null-forgiving operator.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long> info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.ActiveSession),
                Converter = null,
                Getter = static obj => ((global::App.Models.ActiveSession)obj).Start,
                Setter = static (obj, value) => ((global::App.Models.ActiveSession)obj).Start = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString576(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString577(),
                AttributeProviderFactory = static () => typeof(global::App.Models.ActiveSession).GetProperty(nameof(global::App.Models.ActiveSession.Start), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // Creates Start for these options.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // JSON without the start member fails to deserialize.
            properties[0].IsRequired = true;
        
            // End follows the same settings as Start.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long> info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.ActiveSession),
                Converter = null,
                Getter = static obj => ((global::App.Models.ActiveSession)obj).End,
                Setter = static (obj, value) => ((global::App.Models.ActiveSession)obj).End = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString621(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString622(),
                AttributeProviderFactory = static () => typeof(global::App.Models.ActiveSession).GetProperty(nameof(global::App.Models.ActiveSession.End), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // Creates End for slot 1.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // End is required.
            properties[1].IsRequired = true;
        
            // Step follows the same settings.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long> info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>() {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.ActiveSession),
                Converter = null,
                Getter = static obj => ((global::App.Models.ActiveSession)obj).Step,
                Setter = static (obj, value) => ((global::App.Models.ActiveSession)obj).Step = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = global::App.Metadata.StringResources.CachedString623(),
                JsonPropertyName = global::App.Metadata.StringResources.CachedString624(),
                AttributeProviderFactory = static () => typeof(global::App.Models.ActiveSession).GetProperty(nameof(global::App.Models.ActiveSession.Step), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly),
            };
            // Creates Step for slot 2.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            // Step is required, so all three members must be present in the JSON.
            properties[2].IsRequired = true;
            // Returns the three descriptions.
            return properties;
        }
        
        // Writes an ActiveSession directly. A null session becomes JSON null. Otherwise it writes
        // Start, End and Step in that order, each unconditionally, with no default skipping as
        // there is for Active. Example: Start 0, End 10, Step 2 gives all three members, including
        // the 0.
        private void SerializeCounters(global::System.Text.Json.Utf8JsonWriter writer, global::App.Models.ActiveSession value) {
            if (value == null) { 
                writer.WriteNullValue();
                return;
            }
        
            // Must pair with the end-object write.
            writer.WriteStartObject();
            // Zero is still written, matching the metadata path, which has no ignore condition
            // here.
            writer.WriteNumber(PropName_Start, value.Start);
            writer.WriteNumber(PropName_End, value.End);
            writer.WriteNumber(PropName_Step, value.Step);
            // Closes the session object.
            writer.WriteEndObject();
        }
        
        // The three args slots for the ActiveSession creator, all long. Each Name matches its
        // PropertyName, and the Positions 0 to 2 line up with the args indices read by the
        // creator.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CounterConstructorParameters() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                // Start at Position 0.
                Name = global::App.Metadata.StringResources.CachedString576(),
                ParameterType = typeof(long),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                // End at Position 1.
                Name = global::App.Metadata.StringResources.CachedString621(),
                ParameterType = typeof(long),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues() {
                // Step at Position 2.
                Name = global::App.Metadata.StringResources.CachedString623(),
                ParameterType = typeof(long),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
        
        // Fetches ClientStatus metadata through the options on first read and caches it in the
        // backing field, using the same pattern and cast as the other accessors.
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ClientStatus> DetailTypeInfo {
            get => field ?? (field = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::App.Models.ClientStatus>)Options.GetTypeInfo(typeof(global::App.Models.ClientStatus)));
        }
    }
}
