using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace BackupUSB.Licensing;

/// <summary>
/// The machine password a license is bound to, derived from this computer's hardware:
///
///   SystemInformation = upper( RemoveUseLess( MD5hex(BiosId + BaseBoardId + CpuId) + "BACKUPUSB" ).Substring(0, 25) )
///   BaseString        = Boring( InverseByBase(SystemInformation, 10) )
///   ExpectedPassword  = MakePassword(BaseString, "421")
/// </summary>
public static class MachineId
{
    /// <summary>Product name embedded in the fingerprint - keep it exactly "BACKUPUSB" so the password matches.</summary>
    public const string ProductName = "BACKUPUSB";

    /// <summary>Identifier passed to the password generator.</summary>
    private const string Identifier = "421";

    /// <summary>
    /// Computed once per process, so the WMI queries only run on first access.
    /// </summary>
    private static string? _fingerprint;
    private static string? _baseString;
    private static string? _expectedPassword;

    /// <summary>The base string derived from this computer's hardware fingerprint.</summary>
    public static string BaseString => _baseString ??= ComputeBaseString();

    /// <summary>What a valid license's <see cref="LicensePayload.K"/> must equal - derived from the real computer.</summary>
    public static string ExpectedPassword => _expectedPassword ??= TrialMakerEncryption.MakePassword(BaseString, Identifier);

    private static string ComputeBaseString() =>
        TrialMakerEncryption.Boring(TrialMakerEncryption.InverseByBase(GetSystemInfo(), 10));

    /// <summary>
    /// MD5 gives 16 bytes, which is 32 hex digits once the dashes are removed. The string before
    /// Substring is therefore 41 characters, so Substring(0, 25) cannot throw.
    /// </summary>
    private static string GetSystemInfo() =>
        RemoveUseLess(GetFingerPrintHex() + ProductName).Substring(0, 25).ToUpperInvariant();

    /// <summary>Keep only A-Z and 0-9 (walks backwards deleting anything else).</summary>
    private static string RemoveUseLess(string st)
    {
        for (var i = st.Length - 1; i >= 0; i--)
        {
            // Upper-casing here only affects the test. Kept characters stay in their original case
            // until GetSystemInfo upper-cases them.
            var c = char.ToUpperInvariant(st[i]);
            if ((c < 'A' || c > 'Z') && (c < '0' || c > '9'))
                st = st.Remove(i, 1);
        }
        return st;
    }

    /// <summary>MD5 of (BiosId + BaseBoardId + CpuId) as a dash-grouped hex string.</summary>
    private static string GetFingerPrintHex()
    {
        if (!string.IsNullOrEmpty(_fingerprint)) return _fingerprint!;
        // The order Bios + BaseBoard + Cpu, and ASCII (non-ASCII characters become '?'), both feed
        // the hash. Changing either changes ExpectedPassword, and issued licenses stop matching.
        var rawInfo = BiosId() + BaseBoardId() + CpuId();
        using var md5 = MD5.Create();
        var bytes = md5.ComputeHash(Encoding.ASCII.GetBytes(rawInfo));
        _fingerprint = GetHexString(bytes);
        return _fingerprint!;
    }

    /// <summary>Bytes → hex pairs with a '-' after every second byte (e.g. "AB12-CD34-...").</summary>
    private static string GetHexString(byte[] bt)
    {
        var sb = new StringBuilder();
        for (var i = 0; i < bt.Length; i++)
        {
            var d = bt[i];
            var a = d & 0x0F;
            var b = (d >> 4) & 0x0F;
            // High nibble first, e.g. 0xAB → "AB".
            sb.Append((char)(b > 9 ? b - 10 + 'A' : b + '0'));
            sb.Append((char)(a > 9 ? a - 10 + 'A' : a + '0'));
            // A dash follows bytes 2, 4, …, 14 but never the last byte, so 16 bytes give 32 digits
            // and 7 dashes.
            if (i + 1 != bt.Length && (i + 1) % 2 == 0) sb.Append('-');
        }
        return sb.ToString();
    }

    // ---------------- WMI collectors (UniqueId / ProcessorId / Name / Manufacturer; SerialNumber for BIOS and BaseBoard) ----------------

    /// <summary>The CPU's unique ID - falls back through ProcessorId, Name, Manufacturer.</summary>
    public static string CpuId()
    {
        var info = Identify("Win32_Processor", "UniqueId");
        // The fallback order is part of the fingerprint; reordering changes the password on
        // machines where UniqueId is empty.
        if (info == "") info = Identify("Win32_Processor", "ProcessorId");
        if (info == "") info = Identify("Win32_Processor", "Name");
        if (info == "") info = Identify("Win32_Processor", "Manufacturer");
        return info;
    }

    /// <summary>The BIOS serial number, or a generic placeholder when WMI returns nothing.</summary>
    public static string BiosId()
    {
        var info = Identify("Win32_BIOS", "SerialNumber");
        // The placeholder text is hashed like a real serial, so editing it changes the password on
        // machines without a BIOS serial.
        return info == "" ? "BIOS_SerialNumber" : info;
    }

    /// <summary>The motherboard serial number, or a generic placeholder when WMI returns nothing.</summary>
    public static string BaseBoardId()
    {
        var info = Identify("Win32_BaseBoard", "SerialNumber");
        return info == "" ? "BaseBoard_SerialNumber" : info;
    }

    /// <summary>First non-empty <paramref name="wmiProperty"/> from <paramref name="wmiClass"/> - any error is swallowed (returns "").</summary>
    private static string Identify(string wmiClass, string wmiProperty)
    {
        var info = "";
        try
        {
            using var mc = new ManagementClass(wmiClass);
            foreach (var mo in mc.GetInstances())
            {
                try
                {
                    var val = mo[wmiProperty]?.ToString() ?? "";
                    // The first instance with a non-empty value wins, so on a multi-CPU machine
                    // only one processor counts.
                    if (!string.IsNullOrEmpty(val)) { info = val; break; }
                }
                catch { }
                finally { mo.Dispose(); }
            }
        }
        catch { }
        return info;
    }
}
