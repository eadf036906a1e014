#pragma warning disable
namespace App.Serialization
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Nodes;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using global::App.Metadata;
    using global::App.Models;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.504")]
    internal partial class AppJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private static JsonPropertyInfo[] CreateRecordProperties2(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[9];
            JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).ActivationCode,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).ActivationCode = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ActivationCode",
                JsonPropertyName = StringResources.CachedString379(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("ActivationCode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            JsonPropertyInfoValues<string> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).Login,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).Login = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Login",
                JsonPropertyName = StringResources.CachedString592(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("Login", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            JsonPropertyInfoValues<string> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).Password,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).Password = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Password",
                JsonPropertyName = StringResources.CachedString597(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("Password", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;
            JsonPropertyInfoValues<int> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).ServerId,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).ServerId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ServerId",
                JsonPropertyName = StringResources.CachedString599(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("ServerId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<int>(options, info4);
            properties[3].IsRequired = true;
            JsonPropertyInfoValues<string> info5 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).ServerIp,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).ServerIp = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ServerIp",
                JsonPropertyName = StringResources.CachedString601(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("ServerIp", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            properties[4].IsRequired = true;
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;
            JsonPropertyInfoValues<long> info6 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).ExpirationTimestamp,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).ExpirationTimestamp = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ExpirationTimestamp",
                JsonPropertyName = StringResources.CachedString603(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("ExpirationTimestamp", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<long>(options, info6);
            properties[5].IsRequired = true;
            JsonPropertyInfoValues<long> info7 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).LastRefresh,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).LastRefresh = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LastRefresh",
                JsonPropertyName = StringResources.CachedString605(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("LastRefresh", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<long>(options, info7);
            properties[6].IsRequired = true;
            JsonPropertyInfoValues<string> info8 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).SupportId,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).SupportId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SupportId",
                JsonPropertyName = StringResources.CachedString607(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("SupportId", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info8);
            properties[7].IsRequired = true;
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;
            JsonPropertyInfoValues<bool> info9 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.AppCredentials),
                Converter = null,
                Getter = static obj => ((global::App.Models.AppCredentials)obj).UseVlessReality,
                Setter = static (obj, value) => ((global::App.Models.AppCredentials)obj).UseVlessReality = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UseVlessReality",
                JsonPropertyName = StringResources.CachedString609(),
                AttributeProviderFactory = static () => typeof(global::App.Models.AppCredentials).GetProperty("UseVlessReality", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info9);
            properties[8].IsRequired = true;
            return properties;
        }
        private void WriteRecord(Utf8JsonWriter writer, global::App.Models.AppCredentials value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            writer.WriteString(AppCredentialsPropName_ActivationCode, value.ActivationCode);
            writer.WriteString(AppCredentialsPropName_Login, value.Login);
            writer.WriteString(AppCredentialsPropName_Password, value.Password);
            writer.WriteNumber(AppCredentialsPropName_ServerId, value.ServerId);
            writer.WriteString(AppCredentialsPropName_ServerIp, value.ServerIp);
            writer.WriteNumber(AppCredentialsPropName_ExpirationTimestamp, value.ExpirationTimestamp);
            writer.WriteNumber(AppCredentialsPropName_LastRefresh, value.LastRefresh);
            writer.WriteString(AppCredentialsPropName_SupportId, value.SupportId);
            writer.WriteBoolean(AppCredentialsPropName_UseVlessReality, value.UseVlessReality);
            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] RecordParameters()
        {
            return new JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "ActivationCode",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Login",
                    ParameterType = typeof(string),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Password",
                    ParameterType = typeof(string),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "ServerId",
                    ParameterType = typeof(int),
                    Position = 3,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "ServerIp",
                    ParameterType = typeof(string),
                    Position = 4,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "ExpirationTimestamp",
                    ParameterType = typeof(long),
                    Position = 5,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "LastRefresh",
                    ParameterType = typeof(long),
                    Position = 6,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "SupportId",
                    ParameterType = typeof(string),
                    Position = 7,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "UseVlessReality",
                    ParameterType = typeof(bool),
                    Position = 8,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Report> EnvelopeInfo
        {
            get => field ??= (JsonTypeInfo<global::Report>)Options.GetTypeInfo(typeof(global::Report));
        }
        private JsonTypeInfo<global::Report> CreateEnvelopeInfo(JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out JsonTypeInfo<global::Report> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Report>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Report() { Method = (global::App.Models.JsonRpcMethod)args[0], JsonRpc = (string)args[1] },
                    PropertyMetadataInitializer = _ => AppJsonContext.CreateEnvelopeProperties2(options),
                    ConstructorParameterMetadataInitializer = static () => AppJsonContext.EnvelopeParameters(),
                    ConstructorAttributeProviderFactory = static () => typeof(global::Report).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = WriteEnvelope
                };
                
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        private static JsonPropertyInfo[] CreateEnvelopeProperties2(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];
            JsonPropertyInfoValues<global::App.Models.JsonRpcMethod> info10 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Report),
                Converter = null,
                Getter = static obj => ((global::Report)obj).Method,
                Setter = static (obj, value) => ((global::Report)obj).Method = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Method",
                JsonPropertyName = StringResources.CachedString550(),
                AttributeProviderFactory = static () => typeof(global::Report).GetProperty("Method", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(global::App.Models.JsonRpcMethod), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::App.Models.JsonRpcMethod>(options, info10);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            JsonPropertyInfoValues<string> info11 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Report),
                Converter = null,
                Getter = static obj => ((global::Report)obj).JsonRpc,
                Setter = static (obj, value) => ((global::Report)obj).JsonRpc = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "JsonRpc",
                JsonPropertyName = StringResources.CachedString611(),
                AttributeProviderFactory = static () => typeof(global::Report).GetProperty("JsonRpc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info11);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }
        private void WriteEnvelope(Utf8JsonWriter writer, global::Report? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            writer.WritePropertyName(JsonRpcNotificationPropName_Method);
            this.SerializeItem(writer, value.Method);
            writer.WriteString(JsonRpcNotificationPropName_JsonRpc, value.JsonRpc);
            writer.WriteEndObject();
        }
        
        private static JsonParameterInfoValues[] EnvelopeParameters()
        {
            return new JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "Method",
                    ParameterType = typeof(global::App.Models.JsonRpcMethod),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "JsonRpc",
                    ParameterType = typeof(string),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::App.Models.CredentialsListResponse> BatchInfo
        {
            get => field ??= (JsonTypeInfo<global::App.Models.CredentialsListResponse>)Options.GetTypeInfo(typeof(global::App.Models.CredentialsListResponse));
        }
        private JsonTypeInfo<global::App.Models.CredentialsListResponse> CreateBatchInfo(JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out JsonTypeInfo<global::App.Models.CredentialsListResponse> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::App.Models.CredentialsListResponse>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::App.Models.CredentialsListResponse() { Result = (IReadOnlyList<global::App.Models.AppCredentials>)args[0], JsonRpc = (string)args[1] },
                    PropertyMetadataInitializer = _ => AppJsonContext.CreateBatchProperties(options),
                    ConstructorParameterMetadataInitializer = static () => AppJsonContext.BatchParameters(),
                    ConstructorAttributeProviderFactory = static () => typeof(global::App.Models.CredentialsListResponse).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = WriteBatch
                };
                
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        
        private static JsonPropertyInfo[] CreateBatchProperties(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[2];
            JsonPropertyInfoValues<IReadOnlyList<global::App.Models.AppCredentials>> info12 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.CredentialsListResponse),
                Converter = null,
                Getter = static obj => ((global::App.Models.CredentialsListResponse)obj).Result,
                Setter = static (obj, value) => ((global::App.Models.CredentialsListResponse)obj).Result = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Result",
                JsonPropertyName = StringResources.CachedString613(),
                AttributeProviderFactory = static () => typeof(global::App.Models.CredentialsListResponse).GetProperty("Result", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(IReadOnlyList<global::App.Models.AppCredentials>), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<IReadOnlyList<global::App.Models.AppCredentials>>(options, info12);
            properties[0].IsRequired = true;
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            JsonPropertyInfoValues<string> info13 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::App.Models.CredentialsListResponse),
                Converter = null,
                Getter = static obj => ((global::App.Models.CredentialsListResponse)obj).JsonRpc,
                Setter = static (obj, value) => ((global::App.Models.CredentialsListResponse)obj).JsonRpc = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "JsonRpc",
                JsonPropertyName = StringResources.CachedString615(),
                AttributeProviderFactory = static () => typeof(global::App.Models.CredentialsListResponse).GetProperty("JsonRpc", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.DeclaredOnly, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info13);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }
        private void WriteBatch(Utf8JsonWriter writer, global::App.Models.CredentialsListResponse? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            writer.WritePropertyName(JsonRpcPayloadIReadOnlyListAppCredentialsPropName_Result);
            this.WriteItemList(writer, value.Result);
            writer.WriteString(JsonRpcPayloadIReadOnlyListAppCredentialsPropName_JsonRpc, value.JsonRpc);
            writer.WriteEndObject();
        }

        private static JsonParameterInfoValues[] BatchParameters()
        {
            return new JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "Result",
                    ParameterType = typeof(IReadOnlyList<global::App.Models.AppCredentials>),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "JsonRpc",
                    ParameterType = typeof(string),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };
        }
        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::BatchSummary> SummaryInfo
        {
            get => field ??= (JsonTypeInfo<global::BatchSummary>)Options.GetTypeInfo(typeof(global::BatchSummary));
        }
        private JsonTypeInfo<global::BatchSummary> CreateSummaryInfo(JsonSerializerOptions options)
        {
            if (!TryCreateValueInfo(options, out JsonTypeInfo<global::BatchSummary> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::BatchSummary>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::BatchSummary() { Result = (global::App.Models.AppCredentials)args[0], JsonRpc = (string)args[1] },
                    PropertyMetadataInitializer = _ => AppJsonContext.CreateRecordProperties3(options),
                    ConstructorParameterMetadataInitializer = static () => AppJsonContext.RecordConstructorParameters(),
                    ConstructorAttributeProviderFactory = static () => typeof(global::BatchSummary).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = SerializeRecord
                };
                
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore
