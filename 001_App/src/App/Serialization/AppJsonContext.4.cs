using System.Text.Json.Serialization;
using App.Models;

namespace App.Serialization;

[JsonSerializable(typeof(ConfigDocument))]
[JsonSerializable(typeof(TransferRequest))]
[JsonSerializable(typeof(NamedValue))]
[JsonSerializable(typeof(Wrapper))]
[JsonSerializable(typeof(BatchSummary))]
[JsonSerializable(typeof(ConfigRecord))]
[JsonSerializable(typeof(ClientStatus))]
[JsonSerializable(typeof(ActiveSession))]
[JsonSerializable(typeof(IdOnly))]
[JsonSerializable(typeof(Manifest))]
[JsonSerializable(typeof(Invoice))]
[JsonSerializable(typeof(Document))]
[JsonSerializable(typeof(BatchItem))]
[JsonSerializable(typeof(Address))]
[JsonSerializable(typeof(Report))]
[JsonSerializable(typeof(Batch))]
internal partial class AppJsonContext : JsonSerializerContext
{
}
