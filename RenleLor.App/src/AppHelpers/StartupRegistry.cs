/*
 * Manages the app's autostart command in the current user's Run key and its StartupApproved entry.
 * The read methods open keys read-only and return null when either the key or the value is absent.
 * The remove and clear methods do nothing when either is missing. Only SetLauncherPath creates the
 * Run key if it does not exist yet.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Accounts;

namespace AppHelpers;

/// <summary>
/// Reads and writes the per-user Run entry named "RenleLor" and its matching StartupApproved value;
/// every call works on HKCU only.
/// </summary>
internal sealed class StartupRegistry : ISecureStore
{
	private const string RunKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

	private const string StartupApprovedKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run";

	public string? GetLauncherPath()
	{
		using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: false);
		// The raw string is returned without expanding environment variables, so a stored %VAR%
		// path comes back exactly as written.
		return registryKey?.GetValue("RenleLor", null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
	}

	public void SetLauncherPath(string command)
	{
		// A null or empty command throws before the registry is touched.
		ArgumentException.ThrowIfNullOrEmpty(command, "command");
		using RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true) ?? throw new IOException("Registry hive could not open Run.");
		registryKey.SetValue("RenleLor", command, RegistryValueKind.String);
	}

	public void RemoveLauncherPath()
	{
		using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", writable: true);
		registryKey?.DeleteValue("RenleLor", throwOnMissingValue: false);
	}

	public byte[]? GetApprovalState()
	{
		using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run", writable: false);
		// A value of any kind other than binary reads as null through the as-cast.
		return registryKey?.GetValue("RenleLor") as byte[];
	}

	public void ClearApprovalState()
	{
		using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\StartupApproved\\Run", writable: true);
		registryKey?.DeleteValue("RenleLor", throwOnMissingValue: false);
	}
}
