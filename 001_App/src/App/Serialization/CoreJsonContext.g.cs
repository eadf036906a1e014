namespace App.Serialization
{
    internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
