/*
 * Clears the clipboard 30 seconds after ScheduleClear, but only if the clipboard still holds the
 * scheduled text, which is compared by SHA-256 hash. Calling ScheduleClear again stops the pending
 * timer and replaces the expected hash, so only the latest secret is checked. The timer comes from
 * the calling thread's dispatcher queue, so on a thread without one the hash is stored but nothing
 * is scheduled.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Windows.ApplicationModel.DataTransfer;

namespace AppHelpers;

internal static class ClipboardClearer
{
    public static readonly TimeSpan ClearDelay = TimeSpan.FromSeconds(30);
    private static DispatcherQueueTimer? _timer;
    /// <summary>
    /// Only the hash of the secret is stored here, not the text itself.
    /// </summary>
    private static byte[]? _expectedSecretHash;

    public static void ScheduleClear(string expectedSecret)
    {
        _expectedSecretHash = HashSecret(expectedSecret);
        _timer?.Stop();
        _timer = DispatcherQueue.GetForCurrentThread()?.CreateTimer();
        if (_timer is null)
        {
            return;
        }

        _timer.Interval = ClearDelay;
        _timer.IsRepeating = false;
        _timer.Tick += OnTick;
        _timer.Start();
    }

    private static void OnTick(DispatcherQueueTimer timer, object? args)
    {
        timer.Stop();
        timer.Tick -= OnTick;
        var secret = _expectedSecretHash;
        // Taken and reset before the check, so each schedule leads to at most one comparison.
        _expectedSecretHash = null;
        if (secret is not null)
        {
            _ = ClearIfStillOwned(secret);
        }
    }

    private static async Task ClearIfStillOwned(byte[] expectedSecretHash)
    {
        try
        {
            var content = Clipboard.GetContent();
            // Non-text clipboard content is left alone; the comparison of the two 32-byte digests
            // runs in constant time.
            if (content.Contains(StandardDataFormats.Text) && CryptographicOperations.FixedTimeEquals(HashSecret(await content.GetTextAsync()), expectedSecretHash))
            {
                Clipboard.Clear();
            }
        }
        catch
        {
        }
    }

    private static byte[] HashSecret(string value)
    {
        return SHA256.HashData(Encoding.UTF8.GetBytes(value));
    }
}
