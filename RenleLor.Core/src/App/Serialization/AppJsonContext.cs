namespace App.Serialization;

// Only the types listed here get build-time serialization metadata, so any new message type
// exchanged between the app and the background service must be added as another attribute;
// otherwise serializing it through this context fails at run time. The class stays partial and
// empty because the source generator supplies its members, and nested types referenced by these
// roots are included automatically.
internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
}
