using System.Text.Json.Serialization;
using App.Models;

namespace App.Serialization;

[JsonSerializable(typeof(EmptyMessage))]
[JsonSerializable(typeof(TransferRequest))]
[JsonSerializable(typeof(NamedValue))]
[JsonSerializable(typeof(ServiceMessage))]
[JsonSerializable(typeof(BatchSummary))]
[JsonSerializable(typeof(ConfigRecord))]
[JsonSerializable(typeof(ClientStatus))]
[JsonSerializable(typeof(ActiveSession))]
[JsonSerializable(typeof(IdMessage))]
[JsonSerializable(typeof(Manifest))]
[JsonSerializable(typeof(StatusMessage))]
[JsonSerializable(typeof(SessionEvent))]
[JsonSerializable(typeof(SessionEnvelope))]
[JsonSerializable(typeof(ResultMessage))]
[JsonSerializable(typeof(Report))]
[JsonSerializable(typeof(EventMessage))]
internal partial class AppJsonContext : JsonSerializerContext
{
}
