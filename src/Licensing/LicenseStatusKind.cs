/*
 * Licence states checked before backups and shown in settings.
 */
namespace BackupUSB.Licensing;

public enum LicenseStatusKind
{
    Checking,
    Trial,
    Full,
    FullOffline,
    GraceExpired,
    Locked,
}
