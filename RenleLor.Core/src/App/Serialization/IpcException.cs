/*
 * Carries a service or client error code, both as Code and appended to a fixed resource prefix in
 * Message.
 */
using System;
using App.Metadata;

namespace App.Serialization;

public sealed class IpcException : Exception
{
    private readonly string code;

    public IpcException(string code) : base(StringResources.CachedString677() + code)
    {
        this.code = code;
    }

    public string Code => code;
}
