namespace App.Serialization
{

    /// <summary>
    /// Default Source Generation Context for System.Text.Json.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.EmptyMessage))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Serialization.TransferRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Serialization.LoginCredentials))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(ServerResponse))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::BatchSummary))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ConfigRecord))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ClientStatus))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ActiveSession))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.GenerationRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.Manifest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.SessionAccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.GuestLoginRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.AccountRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.CountryListRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Serialization.SessionLanguageRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::App.Models.ProductCatalog))]
    internal partial class AppJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
namespace App.Models
{
    /// <summary>
    /// A numbered reply holding the id, whether it succeeded, its raw JSON result and the error
    /// text. Every field has a setter, and equality and hashing cover all of them. An instance
    /// changed after being used as a dictionary or set key is no longer found there.
    /// </summary>
    public sealed class SettingsRecord : global::App.Serialization.Envelope
    {
        private int _id;
        private bool _isSuccess;
        /// <summary>
        /// The element belongs to the JsonDocument it was read from and cannot be read once that
        /// document is disposed. Copies of this record point at the same document.
        /// </summary>
        private global::System.Text.Json.JsonElement _result;
        private string _error;

        /// <summary>Creates a new <see cref="SettingsRecord" /> instance.</summary>
        public SettingsRecord(int id, bool isSuccess, global::System.Text.Json.JsonElement result, string error) : base()
        {
            _id = id;
            _isSuccess = isSuccess;
            _result = result;
            _error = error;
        }

        /// <summary>Gets the type info for the current instance.</summary>
        protected override global::System.Type PayloadType { get; } = typeof(SettingsRecord);
        public int Id => _id;
        public bool IsSuccess => _isSuccess;
        public global::System.Text.Json.JsonElement Result => _result;
        public string Error => _error;
        public int GetId()
        {
            return _id;
        }
        public void SetId(int id)
        {
            _id = id;
        }

        public bool GetIsSuccess()
        {
            return _isSuccess;
        }
        public void SetIsSuccess(bool isSuccess)
        {
            _isSuccess = isSuccess;
        }

        public global::System.Text.Json.JsonElement GetResult()
        {
            return _result;
        }
        public void SetResult(global::System.Text.Json.JsonElement result)
        {
            _result = result;
        }

        public string GetError()
        {
            return _error;
        }
        public void SetError(string error)
        {
            _error = error;
        }

        /// <summary>Returns a string representation of this instance.</summary>
        public override string ToString()
        {
            global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();

            // The text parts come from resource strings. AppendExtraFields here always returns
            // true, so a space is always written before the closing brace.
            builder.Append(global::App.Metadata.StringResources.CachedString783());
            builder.Append(global::App.Metadata.StringResources.CachedString195());
            if (AppendExtraFields(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }
        /// <summary>Appends property values to the specified string builder.</summary>
        protected override bool AppendExtraFields(global::System.Text.StringBuilder builder)
        {
            // Base fields come first, followed by a separator only when the base wrote any.
            if (base.AppendExtraFields(builder))
            {
                builder.Append(global::App.Metadata.StringResources.CachedString201());
            }

            builder.Append(global::App.Metadata.StringResources.CachedString493());
            builder.Append(GetId().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString784());
            builder.Append(GetIsSuccess().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString785());
            // JsonElement.ToString gives the element's JSON text, with string values unquoted.
            builder.Append(GetResult().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString786());
            // A null Error appends nothing.
            builder.Append(GetError());
            return true;
        }
        public static bool operator!=(SettingsRecord left, SettingsRecord right) => !(left == right);
        /// <summary>
        /// Reference-equal operands, including two nulls, are equal at once. A null left operand is
        /// never asked to compare.
        /// </summary>
        public static bool operator==(SettingsRecord left, SettingsRecord right) => (object)left == (object)right || (object)left is not null && left.Equals(right);
        /// <summary>Returns a unique hash for the current object.</summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            // Each step multiplies the running hash by -1521134295 and adds the next field's hash,
            // in the same field order as Equals, and the arithmetic wraps on overflow. With a base
            // hash of 0 and id 1, this gives 0 × -1521134295 + 1 = 1. With IsSuccess true (hash
            // 1), that becomes 1 × -1521134295 + 1 = -1521134294. A null Error adds 0.
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(_id);
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(_isSuccess);
            // JsonElement compares as a struct, not by JSON content. Equal JSON from two separate
            // parses does not make two records equal.
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Text.Json.JsonElement>.Default.GetHashCode(_result);
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_error);

            return hashCode;
        }
        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj) => Equals(obj as SettingsRecord);
        /// <summary>Determines whether the current instance is a match for the specified value.</summary>
        public sealed override bool Equals(global::App.Serialization.Envelope other) => Equals(other as SettingsRecord);
        /// <summary>Determines whether the specified value is equal to the current object.</summary>
        public bool Equals(SettingsRecord other)
        {
            // The reference check comes first, so comparing an instance with itself skips the
            // field comparisons.
            return (object)this == other ||
                (base.Equals(other) &&
                    global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_id, other._id) &&
                    global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_isSuccess, other._isSuccess) &&
                    global::System.Collections.Generic.EqualityComparer<global::System.Text.Json.JsonElement>.Default.Equals(_result, other._result) &&
                    global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(_error, other._error));
        }

        /// <summary>Creates a new instance with the members of the given instance.</summary>
        public override SettingsRecord CreateCopy()
        {
            // A shallow copy: fields are assigned as they are, and nothing below them is cloned.
            return new SettingsRecord(this);
        }

        /// <summary>
        /// The base copy constructor runs first, so Envelope's own state is copied before these
        /// fields.
        /// </summary>
        private SettingsRecord(SettingsRecord original) : base((global::App.Serialization.Envelope)original)
        {
            _id = original._id;
            _isSuccess = original._isSuccess;
            _result = original._result;
            _error = original._error;
        }

        /// <summary>
        /// The out parameters follow the constructor's order. var (id, isSuccess, result, error) =
        /// record therefore round-trips with new SettingsRecord(id, isSuccess, result, error).
        /// </summary>
        public void Deconstruct(out int id, out bool isSuccess, out global::System.Text.Json.JsonElement result, out string error)
        {
            id = GetId();
            isSuccess = GetIsSuccess();
            result = GetResult();
            error = GetError();
        }
    }
}
namespace App.Models
{
    /// <summary>
    /// A sequence number paired with a ClientStatus snapshot. Setters, value equality and copying
    /// work as in SettingsRecord.
    /// </summary>
    public sealed class NumberedEntry : global::App.Serialization.Envelope
    {
        private long _sequence;
        private ClientStatus _snapshot;

        /// <summary>Creates a new <see cref="NumberedEntry" /> instance.</summary>
        public NumberedEntry(long sequence, ClientStatus snapshot) : base()
        {
            _sequence = sequence;
            _snapshot = snapshot;
        }

        /// <summary>Gets the type info for the current instance.</summary>
        protected override global::System.Type PayloadType { get; } = typeof(NumberedEntry);
        public long Sequence => _sequence;
        public ClientStatus Snapshot => _snapshot;
        public long GetSequence()
        {
            return _sequence;
        }
        public void SetSequence(long sequence)
        {
            _sequence = sequence;
        }

        public ClientStatus GetSnapshot()
        {
            return _snapshot;
        }
        public void SetSnapshot(ClientStatus snapshot)
        {
            _snapshot = snapshot;
        }

        /// <summary>Returns a string representation of this instance.</summary>
        public override string ToString()
        {
            global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();

            builder.Append(global::App.Metadata.StringResources.CachedString787());
            builder.Append(global::App.Metadata.StringResources.CachedString195());
            if (AppendExtraFields(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }
        /// <summary>Appends property values to the specified string builder.</summary>
        protected override bool AppendExtraFields(global::System.Text.StringBuilder builder)
        {
            if (base.AppendExtraFields(builder))
            {
                builder.Append(global::App.Metadata.StringResources.CachedString201());
            }

            // These labels are the same resources KeyedEntry uses for its two fields.
            builder.Append(global::App.Metadata.StringResources.CachedString788());
            builder.Append(GetSequence().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString789());
            // Append(object) writes the snapshot's ToString. A null snapshot appends nothing.
            builder.Append(GetSnapshot());
            return true;
        }
        public static bool operator!=(NumberedEntry left, NumberedEntry right) => !(left == right);
        public static bool operator==(NumberedEntry left, NumberedEntry right) => (object)left == (object)right || (object)left is not null && left.Equals(right);
        /// <summary>Returns a unique hash for the current object.</summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(_sequence);
            // The entry's equality and hash follow ClientStatus's own Equals and GetHashCode.
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<ClientStatus>.Default.GetHashCode(_snapshot);

            return hashCode;
        }
        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj) => Equals(obj as NumberedEntry);
        /// <summary>Determines whether the current instance is a match for the specified value.</summary>
        public sealed override bool Equals(global::App.Serialization.Envelope other) => Equals(other as NumberedEntry);
        /// <summary>Determines whether the specified value is equal to the current object.</summary>
        public bool Equals(NumberedEntry other)
        {
            return (object)this == other ||
                (base.Equals(other) &&
                    global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(_sequence, other._sequence) &&
                    global::System.Collections.Generic.EqualityComparer<ClientStatus>.Default.Equals(_snapshot, other._snapshot));
        }

        /// <summary>Creates a new instance with the members of the given instance.</summary>
        public override NumberedEntry CreateCopy()
        {
            // The snapshot is assigned to the copy, not cloned.
            return new NumberedEntry(this);
        }

        private NumberedEntry(NumberedEntry original) : base((global::App.Serialization.Envelope)original)
        {
            _sequence = original._sequence;
            _snapshot = original._snapshot;
        }

        public void Deconstruct(out long sequence, out ClientStatus snapshot)
        {
            sequence = this.GetSequence();
            snapshot = GetSnapshot();
        }
    }
}
namespace App.Models
{
    /// <summary>
    /// Same shape as NumberedEntry, with an ActiveSession in place of the snapshot, and printed
    /// under the same two field labels.
    /// </summary>
    public sealed class KeyedEntry : global::App.Serialization.Envelope
    {
        private long _sequence;
        private ActiveSession _session;

        /// <summary>Creates a new <see cref="KeyedEntry" /> instance.</summary>
        public KeyedEntry(long sequence, ActiveSession session) : base()
        {
            _sequence = sequence;
            _session = session;
        }

        /// <summary>Gets the type info for the current instance.</summary>
        protected override global::System.Type PayloadType { get; } = typeof(KeyedEntry);
        public long Sequence => _sequence;
        public ActiveSession Session => _session;
        public long GetSequence()
        {
            return _sequence;
        }
        public void SetSequence(long sequence)
        {
            _sequence = sequence;
        }

        public ActiveSession GetSession()
        {
            return _session;
        }
        public void SetSession(ActiveSession session)
        {
            _session = session;
        }

        /// <summary>Returns a string representation of this instance.</summary>
        public override string ToString()
        {
            global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();

            builder.Append(global::App.Metadata.StringResources.CachedString790());
            builder.Append(global::App.Metadata.StringResources.CachedString195());
            if (AppendExtraFields(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }
        /// <summary>Appends property values to the specified string builder.</summary>
        protected override bool AppendExtraFields(global::System.Text.StringBuilder builder)
        {
            if (base.AppendExtraFields(builder))
            {
                builder.Append(global::App.Metadata.StringResources.CachedString201());
            }

            builder.Append(global::App.Metadata.StringResources.CachedString788());
            builder.Append(GetSequence().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString789());
            builder.Append(GetSession());
            return true;
        }
        public static bool operator!=(KeyedEntry left, KeyedEntry right) => !(left == right);
        public static bool operator==(KeyedEntry left, KeyedEntry right) => (object)left == (object)right || (object)left is not null && left.Equals(right);
        /// <summary>Returns a unique hash for the current object.</summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(_sequence);
            // As with NumberedEntry, equality follows ActiveSession's own Equals and GetHashCode.
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<ActiveSession>.Default.GetHashCode(_session);

            return hashCode;
        }
        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj) => Equals(obj as KeyedEntry);
        /// <summary>Determines whether the current instance is a match for the specified value.</summary>
        public sealed override bool Equals(global::App.Serialization.Envelope other) => Equals(other as KeyedEntry);
        /// <summary>Determines whether the specified value is equal to the current object.</summary>
        public bool Equals(KeyedEntry other)
        {
            return (object)this == other ||
                (base.Equals(other) &&
                    global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(_sequence, other._sequence) &&
                    global::System.Collections.Generic.EqualityComparer<ActiveSession>.Default.Equals(_session, other._session));
        }

        /// <summary>Creates a new instance with the members of the given instance.</summary>
        public override KeyedEntry CreateCopy()
        {
            return new KeyedEntry(this);
        }

        private KeyedEntry(KeyedEntry original) : base((global::App.Serialization.Envelope)original)
        {
            _sequence = original._sequence;
            _session = original._session;
        }

        public void Deconstruct(out long sequence, out ActiveSession session)
        {
            sequence = this.GetSequence();
            session = GetSession();
        }
    }
}
