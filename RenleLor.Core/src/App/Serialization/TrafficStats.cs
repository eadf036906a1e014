/*
 * Upload and download counters, as returned by FeatureAccess.GetTrafficAsync.
 */
namespace App.Serialization
{
    public readonly record struct TrafficStats(long Upload, long Download);
}
