// The client code names each wire frame and payload under several names; each alias points one of
// those names at the single type that carries it on the wire.
global using ResponseFrame = App.Models.SettingsRecord;
global using TransferResult = App.Models.SettingsRecord;
global using SnapshotPush = App.Models.NumberedEntry;
global using SessionPush = App.Models.KeyedEntry;
global using ConnectPayload = App.Serialization.LoginCredentials;
global using LoginResult = App.Models.SessionAccountRequest;
global using AuthResult = App.Models.GuestLoginRequest;
global using EmptyPayload = App.Models.EmptyMessage;
global using CachePayload = App.Serialization.ServerResponse;
global using ExecuteResponse = App.Models.AccountRequest;
global using PagePayload = BatchSummary;
global using PageListResponse = App.Models.CountryListRequest;
global using QueryPayload = App.Serialization.SessionLanguageRequest;
global using Catalog = App.Models.ProductCatalog;
global using CatalogEntry = App.Models.Product;
global using AckAccepted = App.Models.GenerationRequest;
global using ConnectRequest = ConfigRecord;
global using Endpoint = Accounts.Credentials;
global using Offer = Accounts.PriceOffer;
