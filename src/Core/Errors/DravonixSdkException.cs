using System;

namespace Dravonix.Sdk.Core.Errors;

/// <summary>An SDK or API failure with a machine-readable code such as <c>INVALID_REQUEST</c>.</summary>
public sealed class DravonixSdkException : Exception
{
    public DravonixSdkException(string code, string message) : base(message) => Code = code;

    /// <summary>The error code.</summary>
    public string Code { get; }
}
