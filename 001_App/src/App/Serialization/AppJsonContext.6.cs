namespace App.Serialization
{
    // Source-generated System.Text.Json context: serialization metadata is produced at compile
    // time for only the types listed here, so every message type exchanged with the background
    // service must have its own attribute. A type left off has no metadata in this context, and
    // serializing it through this context fails at run time rather than at build time. Several
    // types are declared in the global namespace.
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.StatusRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Serialization.TransferRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::NamedValue))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ResultResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BatchSummary))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConfigRecord))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ClientStatus))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ActiveSession))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ServerQuery))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.Manifest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.SessionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.SessionUpdate))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ServerDetails))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.CountryList))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Report))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ServerList))]
    internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
