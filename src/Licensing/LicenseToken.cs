using System;
using System.Text;
using System.Text.Json;
using Chaos.NaCl;

namespace BackupUSB.Licensing;

/// <summary>Reads a license token the seller made - <c>base64url(json).base64url(signature)</c> - and checks who signed it.</summary>
public static class LicenseToken
{
    // Public key of the seller's Ed25519 key pair. It gets compiled into the app; it can check a license, NOT make one.
    private const string PublicKeyB64Url = "AQhlVc6Lm4HDBtWTsurnboQBuuBYeX3WNEveKEN4-6A";

    /// <summary>The payload if <paramref name="token"/> is well formed and signed by the seller; otherwise <c>null</c>.</summary>
    public static LicensePayload? Verify(string? token)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;
        var dot = token.IndexOf('.');
        // dot <= 0 rejects an empty body and a token with no dot; a dot at the end rejects an
        // empty signature. Only the first dot splits, so any later dots end up in the signature
        // part.
        if (dot <= 0 || dot == token.Length - 1) return null;
        var bodyB64 = token.Substring(0, dot);
        var sigB64 = token.Substring(dot + 1);
        try
        {
            var sig = B64UrlDecode(sigB64);
            var publicKey = B64UrlDecode(PublicKeyB64Url);
            if (sig.Length != 64 || publicKey.Length != 32) return null;
            // The signature covers the base64url body text exactly as it appears in the token, not
            // the decoded JSON, so the body must not be re-encoded before checking.
            var message = Encoding.ASCII.GetBytes(bodyB64);
            if (!Ed25519.Verify(sig, message, publicKey)) return null; // signature doesn't match - forged or copied wrong
            var json = Encoding.UTF8.GetString(B64UrlDecode(bodyB64));
            return JsonSerializer.Deserialize<LicensePayload>(json);
        }
        catch { return null; }
    }

    /// <summary>base64url (RFC 4648 without padding) → bytes.</summary>
    public static byte[] B64UrlDecode(string s)
    {
        var t = s.Replace('-', '+').Replace('_', '/');
        // Restores the stripped padding, e.g. "QUI" (3) → "QUI=". A length of 1 mod 4 is never
        // valid base64; FromBase64String throws and Verify returns null.
        switch (t.Length % 4)
        {
            case 2: t += "=="; break;
            case 3: t += "="; break;
        }
        return Convert.FromBase64String(t);
    }
}
