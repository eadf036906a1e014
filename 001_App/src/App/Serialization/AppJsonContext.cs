namespace App.Serialization;

// Only the types listed here get build-time serialization metadata, so any new message type
// exchanged between the app and the background service must be added as another attribute;
// otherwise serializing it through this context fails at run time. The class stays partial and
// empty because the source generator supplies its members, and nested types referenced by these
// roots are included automatically.
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.AppConfig))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Serialization.TransferRequest))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NamedValue))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Serialization.RequestEnvelope))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BatchSummary))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConfigRecord))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ClientStatus))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ActiveSession))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.SessionInfo))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.Manifest))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ServerInfo))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ServerList))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.UsageInfo))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.UsageReport))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Report))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.AccountInfo))]
internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
}
