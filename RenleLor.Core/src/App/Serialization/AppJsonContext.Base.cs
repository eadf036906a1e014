using System.Text.Json;
using System.Text.Json.Serialization;
using App.Models;

namespace App.Serialization;

internal partial class AppJsonContext : JsonSerializerContext { }
