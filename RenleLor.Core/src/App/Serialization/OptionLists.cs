/*
 * Protocol and option lists for the client's settings. ProtocolNames decides which
 * ClientStatus.Protocol values pass validation. DefaultProtocols and the four internal argument
 * arrays all start with the same resource entry. The public Modes, Regions, DnsProviders and
 * Proxies properties return those lists themselves, not copies. Every value is read from
 * StringResources when the class initializes.
 */
using System.Collections.Generic;
using App.Metadata;

namespace App.Serialization;

public static class OptionLists
{
    public const string None = "";
    public const string Socks = "socks";
    public const string Vless = "vless";
    public const string Automatic = "automatic";
    internal const int MaxSlots = 8;

    /// <summary>
    /// ClientStatus.Validate rejects any Protocol not in this list. ClientStatus.Default takes its
    /// Protocol from the same resource as the first entry.
    /// </summary>
    private static readonly IReadOnlyList<string> protocolNames = [
        StringResources.CachedString23(),
        StringResources.CachedString151(),
        StringResources.CachedString152(),
        StringResources.CachedString154(),
        StringResources.CachedString153(),
        StringResources.CachedString155(),
        StringResources.CachedString156(),
        ];

    public static IReadOnlyList<string> ProtocolNames => protocolNames;

    private static readonly IReadOnlyList<string> defaultProtocols = [StringResources.CachedString163(), StringResources.CachedString151(), StringResources.CachedString152()];

    public static IReadOnlyList<string> DefaultProtocols => defaultProtocols;

    /// <summary>
    /// These are plain arrays, unlike the IReadOnlyList fields. Modes, DnsProviders and Proxies
    /// return these same instances, so writing an element through any of them changes what every
    /// later reader sees.
    /// </summary>
    internal static readonly string[] SocksArguments = [StringResources.CachedString163(), StringResources.CachedString692(), StringResources.CachedString693(), StringResources.CachedString694()];

    internal static readonly string[] VlessArguments = [StringResources.CachedString163(), StringResources.CachedString164(), StringResources.CachedString172(), StringResources.CachedString155(), StringResources.CachedString156()];

    internal static readonly string[] AutomaticArguments = [StringResources.CachedString163(), StringResources.CachedString695(), StringResources.CachedString462()];

    /// <summary>
    /// The settings' choices are these shared lists.
    /// </summary>
    public static string[] Modes => VlessArguments;

    /// <summary>
    /// Returns the default protocol list, not a separate list of regions.
    /// </summary>
    public static IReadOnlyList<string> Regions => DefaultProtocols;

    public static string[] DnsProviders => FallbackArguments;

    public static string[] Proxies => SocksArguments;

    /// <summary>
    /// Being declared after DnsProviders does no harm, because that property reads this field on
    /// each call, after type initialization has run.
    /// </summary>
    internal static readonly string[] FallbackArguments = [StringResources.CachedString163(), StringResources.CachedString695(), StringResources.CachedString696(), StringResources.CachedString697(), StringResources.CachedString698()];
}
