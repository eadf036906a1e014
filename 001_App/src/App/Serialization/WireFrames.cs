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
    public sealed class SettingsRecord : global::App.Serialization.Envelope
    {
        private int _number;
        private bool _enabled;
        private global::System.Text.Json.JsonElement _payload;
        private string _label;

        /// <summary>Creates a new <see cref="SettingsRecord" /> instance.</summary>
        public SettingsRecord(int number, bool enabled, global::System.Text.Json.JsonElement payload, string label) : base()
        {
            _number = number;
            _enabled = enabled;
            _payload = payload;
            _label = label;
        }

        /// <summary>Gets the type info for the current instance.</summary>
        protected override global::System.Type PayloadType { get; } = typeof(SettingsRecord);
        public int Id => _number;
        public bool IsSuccess => _enabled;
        public global::System.Text.Json.JsonElement Result => _payload;
        public string Error => _label;
        public int GetNumber()
        {
            return _number;
        }
        public void SetNumber(int number)
        {
            _number = number;
        }

        public bool GetEnabled()
        {
            return _enabled;
        }
        public void SetEnabled(bool enabled)
        {
            _enabled = enabled;
        }

        public global::System.Text.Json.JsonElement GetPayload()
        {
            return _payload;
        }
        public void SetPayload(global::System.Text.Json.JsonElement payload)
        {
            _payload = payload;
        }

        public string GetLabel()
        {
            return _label;
        }
        public void SetLabel(string label)
        {
            _label = label;
        }

        /// <summary>Returns a string representation of this instance.</summary>
        public override string ToString()
        {
            global::System.Text.StringBuilder builder = new global::System.Text.StringBuilder();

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
            if (base.AppendExtraFields(builder))
            {
                builder.Append(global::App.Metadata.StringResources.CachedString201());
            }

            builder.Append(global::App.Metadata.StringResources.CachedString493());
            builder.Append(GetNumber().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString784());
            builder.Append(GetEnabled().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString785());
            builder.Append(GetPayload().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString786());
            builder.Append(GetLabel());
            return true;
        }
        public static bool operator!=(SettingsRecord left, SettingsRecord right) => !(left == right);
        public static bool operator==(SettingsRecord left, SettingsRecord right) => (object)left == (object)right || (object)left is not null && left.Equals(right);
        /// <summary>Returns a unique hash for the current object.</summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(_number);
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(_enabled);
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Text.Json.JsonElement>.Default.GetHashCode(_payload);
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(_label);

            return hashCode;
        }
        /// <summary>Determines whether the specified object is equal to the current object.</summary>
        public override bool Equals(object obj) => Equals(obj as SettingsRecord);
        /// <summary>Determines whether the current instance is a match for the specified value.</summary>
        public sealed override bool Equals(global::App.Serialization.Envelope other) => Equals(other as SettingsRecord);
        /// <summary>Determines whether the specified value is equal to the current object.</summary>
        public bool Equals(SettingsRecord other)
        {
            return (object)this == other ||
                (base.Equals(other) &&
                    global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_number, other._number) &&
                    global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_enabled, other._enabled) &&
                    global::System.Collections.Generic.EqualityComparer<global::System.Text.Json.JsonElement>.Default.Equals(_payload, other._payload) &&
                    global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(_label, other._label));
        }

        /// <summary>Creates a new instance with the members of the given instance.</summary>
        public override SettingsRecord CreateCopy()
        {
            return new SettingsRecord(this);
        }

        private SettingsRecord(SettingsRecord original) : base((global::App.Serialization.Envelope)original)
        {
            _number = original._number;
            _enabled = original._enabled;
            _payload = original._payload;
            _label = original._label;
        }

        public void Deconstruct(out int number, out bool enabled, out global::System.Text.Json.JsonElement payload, out string label)
        {
            number = GetNumber();
            enabled = GetEnabled();
            payload = GetPayload();
            label = GetLabel();
        }
    }
}
namespace App.Models
{
    public sealed class NumberedEntry : global::App.Serialization.Envelope
    {
        private long _serial;
        private ClientStatus _child;

        /// <summary>Creates a new <see cref="NumberedEntry" /> instance.</summary>
        public NumberedEntry(long serial, ClientStatus child) : base()
        {
            _serial = serial;
            _child = child;
        }

        /// <summary>Gets the type info for the current instance.</summary>
        protected override global::System.Type PayloadType { get; } = typeof(NumberedEntry);
        public long Sequence => _serial;
        public ClientStatus Snapshot => _child;
        public long GetSerial()
        {
            return _serial;
        }
        public void SetSerial(long serial)
        {
            _serial = serial;
        }

        public ClientStatus GetChild()
        {
            return _child;
        }
        public void SetChild(ClientStatus child)
        {
            _child = child;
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

            builder.Append(global::App.Metadata.StringResources.CachedString788());
            builder.Append(GetSerial().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString789());
            builder.Append(GetChild());
            return true;
        }
        public static bool operator!=(NumberedEntry left, NumberedEntry right) => !(left == right);
        public static bool operator==(NumberedEntry left, NumberedEntry right) => (object)left == (object)right || (object)left is not null && left.Equals(right);
        /// <summary>Returns a unique hash for the current object.</summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(_serial);
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<ClientStatus>.Default.GetHashCode(_child);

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
                    global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(_serial, other._serial) &&
                    global::System.Collections.Generic.EqualityComparer<ClientStatus>.Default.Equals(_child, other._child));
        }

        /// <summary>Creates a new instance with the members of the given instance.</summary>
        public override NumberedEntry CreateCopy()
        {
            return new NumberedEntry(this);
        }

        private NumberedEntry(NumberedEntry original) : base((global::App.Serialization.Envelope)original)
        {
            _serial = original._serial;
            _child = original._child;
        }

        public void Deconstruct(out long from, out ClientStatus to)
        {
            from = this.GetSerial();
            to = GetChild();
        }
    }
}
namespace App.Models
{
    public sealed class KeyedEntry : global::App.Serialization.Envelope
    {
        private long _identifier;
        private ActiveSession _link;

        /// <summary>Creates a new <see cref="KeyedEntry" /> instance.</summary>
        public KeyedEntry(long identifier, ActiveSession link) : base()
        {
            _identifier = identifier;
            _link = link;
        }

        /// <summary>Gets the type info for the current instance.</summary>
        protected override global::System.Type PayloadType { get; } = typeof(KeyedEntry);
        public long Sequence => _identifier;
        public ActiveSession Status => _link;
        public long GetIdentifier()
        {
            return _identifier;
        }
        public void SetIdentifier(long identifier)
        {
            _identifier = identifier;
        }

        public ActiveSession GetLink()
        {
            return _link;
        }
        public void SetLink(ActiveSession link)
        {
            _link = link;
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
            builder.Append(GetIdentifier().ToString());
            builder.Append(global::App.Metadata.StringResources.CachedString789());
            builder.Append(GetLink());
            return true;
        }
        public static bool operator!=(KeyedEntry left, KeyedEntry right) => !(left == right);
        public static bool operator==(KeyedEntry left, KeyedEntry right) => (object)left == (object)right || (object)left is not null && left.Equals(right);
        /// <summary>Returns a unique hash for the current object.</summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();

            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<long>.Default.GetHashCode(_identifier);
            hashCode = (hashCode * -1521134295) + global::System.Collections.Generic.EqualityComparer<ActiveSession>.Default.GetHashCode(_link);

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
                    global::System.Collections.Generic.EqualityComparer<long>.Default.Equals(_identifier, other._identifier) &&
                    global::System.Collections.Generic.EqualityComparer<ActiveSession>.Default.Equals(_link, other._link));
        }

        /// <summary>Creates a new instance with the members of the given instance.</summary>
        public override KeyedEntry CreateCopy()
        {
            return new KeyedEntry(this);
        }

        private KeyedEntry(KeyedEntry original) : base((global::App.Serialization.Envelope)original)
        {
            _identifier = original._identifier;
            _link = original._link;
        }

        public void Deconstruct(out long id, out ActiveSession contact)
        {
            id = this.GetIdentifier();
            contact = GetLink();
        }
    }
}
