using System.Text.Json;
using System.Text.Json.Serialization;
using App.Models;

namespace App.Serialization;

[JsonSerializable(typeof(ServerLocation))]
[JsonSerializable(typeof(TransferRequest))]
[JsonSerializable(typeof(NamedValue))]
[JsonSerializable(typeof(RpcRequest))]
[JsonSerializable(typeof(BatchSummary))]
[JsonSerializable(typeof(ConfigRecord))]
[JsonSerializable(typeof(ClientStatus))]
[JsonSerializable(typeof(ActiveSession))]
[JsonSerializable(typeof(ConnectRequest))]
[JsonSerializable(typeof(Manifest))]
[JsonSerializable(typeof(AppSettings))]
[JsonSerializable(typeof(UpdateInfo))]
[JsonSerializable(typeof(TrafficStats))]
[JsonSerializable(typeof(DiagnosticsReport))]
[JsonSerializable(typeof(Report))]
[JsonSerializable(typeof(CredentialsListResponse))]
internal partial class AppJsonContext : JsonSerializerContext { }
