using System;
using System.Linq;
using System.Text;

namespace BackupUSB.Licensing;

/// <summary>
/// Deterministic string transforms behind <see cref="MachineId"/>: the same input always gives the same
/// output, so the installation id and the machine password stay fixed for one computer.
/// </summary>
public static class TrialMakerEncryption
{
    /// <summary>Reverses the string in blocks of <paramref name="moveBase"/> characters ("ABCDE", 2 → "BADCE").</summary>
    public static string InverseByBase(string st, int moveBase)
    {
        var sb = new StringBuilder(st.Length);
        for (var i = 0; i < st.Length; i += moveBase)
        {
            var end = Math.Min(i + moveBase, st.Length) - 1;
            for (var j = end; j >= i; j--) sb.Append(st[j]);
        }
        return sb.ToString();
    }

    /// <summary>Shuffles the characters: each one is inserted at a place that its code and index decide.</summary>
    public static string Boring(string st)
    {
        var sb = new StringBuilder(st.Length);
        for (var i = 0; i < st.Length; i++)
            sb.Insert((st[i] + i) % (sb.Length + 1), st[i]);
        return sb.ToString();
    }

    /// <summary>One character of A-Z / 0-9 per character of <paramref name="st"/>, mixed with the digits of <paramref name="identifier"/>.</summary>
    public static string MakePassword(string st, string identifier)
    {
        const string alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        var digits = identifier.Where(char.IsDigit).Select(c => c - '0' + 1).DefaultIfEmpty(1).ToArray();
        var sb = new StringBuilder(st.Length);
        var carry = digits.Sum();
        for (var i = 0; i < st.Length; i++)
        {
            carry = (carry * 31 + st[i] * digits[i % digits.Length]) % 1_000_003;
            sb.Append(alphabet[carry % alphabet.Length]);
        }
        return sb.ToString();
    }
}
