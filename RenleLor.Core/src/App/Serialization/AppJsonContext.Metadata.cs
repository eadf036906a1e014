namespace App.Serialization
{
    // Source-generated System.Text.Json context: serialization metadata is produced at compile
    // time for only the types listed here, so every message type exchanged with the background
    // service must have its own attribute. A type left off has no metadata in this context, and
    // serializing it through this context fails at run time rather than at build time. Several
    // types are declared in the global namespace.
    internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
