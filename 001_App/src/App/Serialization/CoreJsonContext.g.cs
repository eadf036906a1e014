namespace App.Serialization
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.SettingsDocument))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(TransferRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(NamedValue))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(ServerEntry))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(BatchSummary))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(ConfigRecord))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ClientStatus))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ActiveSession))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.DeviceInfo))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.Manifest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.SessionState))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ConnectionOptions))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.TunnelConfig))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.AccountInfo))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(Report))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.UpdateInfo))]
    internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
