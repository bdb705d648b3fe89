// Stand-in for the Chaos.NaCl library, which no package registry serves: only the one member that
// LicenseToken calls, handing the work on to BouncyCastle's Ed25519 (RFC 8032) verification.
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace Chaos.NaCl;

public static class Ed25519
{
    /// <summary>True when <paramref name="signature"/> is a valid Ed25519 signature of <paramref name="message"/> by <paramref name="publicKey"/>.</summary>
    public static bool Verify(byte[] signature, byte[] message, byte[] publicKey)
    {
        var signer = new Ed25519Signer();
        signer.Init(false, new Ed25519PublicKeyParameters(publicKey, 0));
        signer.BlockUpdate(message, 0, message.Length);
        return signer.VerifySignature(signature);
    }
}
