/*
 * Holds the interface language for the whole process and turns string keys into text in that
 * language. The language is read once from a per-user registry value when the class is first
 * touched. It is kept in one static field and changed only through Set, which may write it back
 * and then raises Changed. T looks a key up in the Polish or the English dictionary, depending on
 * that field, and formats the text when arguments are passed. Because T reads the field on every
 * call, text built after a change is in the new language. Text built before it stays as it was
 * until a Changed subscriber rebuilds it.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace BackupUSB;

/// <summary>
/// Proste, globalne zarządzanie językiem interfejsu (bez zasobów .resx — słowniki kluczy).
/// Zmiana języka zdarza się na żywo w oknie Ustawienia; inne okna odczytują <see cref="T"/> przy
/// tworzeniu widoków — stąd zdarzenie <see cref="Changed"/> do (opcjonalnego) odświeżenia otwartych okien.
/// Preferencja trwała w HKCU (jak inne drobne ustawienia interfejsu tej aplikacji).
/// </summary>
public static class Loc
{
    /// <summary>
    /// Subkey path below HKEY_CURRENT_USER, shared by Load, which only opens it, and Save, which
    /// creates it when it is absent. Being per-user, writing it needs no elevation, and each
    /// Windows account keeps its own language choice.
    /// </summary>
    private const string RegKey = @"Software\BackupUSB";
    /// <summary>
    /// Name of the string value inside that subkey. Save only ever writes "en" or "pl", and Load
    /// treats everything except a case-insensitive "en" as Polish.
    /// </summary>
    private const string RegValue = "lang";

    /// <summary>
    /// The single source of truth for the current language. The static constructor sets it once
    /// from the registry, and afterwards only Set changes it. T reads it on every call, so a change
    /// takes effect for the very next lookup, with no cache to clear.
    /// </summary>
    private static AppLang _lang;
    /// <summary>
    /// Read-only view of the field. Callers cannot assign it and must go through Set, so that
    /// persistence and the Changed notification stay in step with the value.
    /// </summary>
    public static AppLang Lang => _lang;

    /// <summary>Zgłaszane po zmianie języka.</summary>
    public static event System.Action? Changed;

    /// <summary>
    /// Runs once, on the first access to any member of Loc, so the registry is read lazily rather
    /// than at program start. All static field initializers, including both dictionaries, have
    /// already run by the time its body executes.
    /// </summary>
    static Loc()
    {
        // Load catches every exception and falls back to Polish, so a broken or missing registry
        // entry never makes the type initializer fail. An exception escaping here would leave Loc
        // unusable for the rest of the process, with every access throwing
        // TypeInitializationException.
        _lang = Load();
    }

    /// <summary>Zmienia język i (domyślnie) zapisuje preferencję.</summary>
    public static void Set(AppLang lang, bool persist = true)
    {
        // Choosing the language already in effect does nothing: no value is written and Changed is
        // not raised. A settings control that fires when the same item is re-selected therefore
        // does not make subscribers rebuild their windows.
        if (lang == _lang) return;
        // The field is updated before saving and before the event. Handlers of Changed, which
        // rebuild text through T, therefore already see the new language.
        _lang = lang;
        // With persist false, the change lasts only for this process, and the next start loads
        // whatever was saved last. Save swallows its own errors, so a failed write does not
        // prevent the event below.
        if (persist) Save(lang);
        // The null-conditional call skips the event when nobody has subscribed. Handlers run
        // synchronously on the caller's thread. If one throws, the exception reaches the caller of
        // Set after the language has already been switched and saved.
        Changed?.Invoke();
    }

    /// <summary>Tekst dla klucza w aktualnym języku; opcjonalnie z parametrami formatu {0},{1}…</summary>
    public static string T(string key, params object[] args)
    {
        // Any value other than En, including any further enum member, selects the Polish
        // dictionary, which makes Polish the fallback language.
        var dict = _lang == AppLang.En ? En : Pl;
        // A key missing from the chosen dictionary yields the key itself; for example,
        // T("no.such") returns "no.such". This keeps the UI readable and makes a missing entry
        // visible instead of throwing. There is no fallback from English to Polish text, or the
        // other way round.
        var s = dict.TryGetValue(key, out var v) ? v : key;
        // With no arguments, the text is returned unchanged, so literal braces in it are harmless;
        // with arguments, it goes through string.Format. For example, in English mode,
        // T("log.doneErrors", "sync", 2) gives "Finished with errors: sync. Errors: 2.". Callers
        // must pass at least as many arguments as the highest placeholder index plus one, or
        // string.Format throws FormatException. Extra arguments are ignored, and a missing key
        // with arguments is itself used as the format string.
        return args.Length == 0 ? s : string.Format(s, args);
    }

    /// <summary>
    /// Reads the saved preference and is called only from the static constructor. It maps every
    /// outcome, including errors, to a language, so a problem with the registry cannot block
    /// startup.
    /// </summary>
    private static AppLang Load()
    {
        // Registry access can throw, for example SecurityException or UnauthorizedAccessException
        // when the subkey is not readable. The catch below turns any such exception into the
        // Polish default.
        try
        {
            // OpenSubKey opens the subkey read-only and returns null when it does not exist, as on
            // a first run before any Save. The using declaration tolerates null and disposes the
            // handle when the method returns.
            using var key = Registry.CurrentUser.OpenSubKey(RegKey);
            // Several cases end up as null here: no subkey, no value, or a value that is not a
            // string, such as a DWORD. Null fails the comparison and gives Polish.
            // ToLowerInvariant makes "EN" or "En" count as English, while "de" gives Polish.
            return (key?.GetValue(RegValue) as string)?.ToLowerInvariant() == "en" ? AppLang.En : AppLang.Pl;
        }
        catch { return AppLang.Pl; }
    }

    /// <summary>
    /// Writes the preference and is called only from Set when persist is true. It returns nothing
    /// and reports no failure, so callers cannot tell whether the choice will survive a restart.
    /// </summary>
    private static void Save(AppLang lang)
    {
        // Writing can fail, for example on a locked-down profile. The empty catch keeps the
        // in-memory language, which Set has already applied, so the UI keeps working in the chosen
        // language for this session.
        try
        {
            // CreateSubKey opens the subkey for writing and creates it first when it is missing.
            // The first save on a fresh profile therefore works without a separate existence
            // check.
            using var key = Registry.CurrentUser.CreateSubKey(RegKey);
            // Writes a string value that Load reads back: "en" for English and "pl" for every
            // other value, which matches Load treating anything but "en" as Polish. An existing
            // value is overwritten. If CreateSubKey returned null, the null-conditional call skips
            // the write silently.
            key?.SetValue(RegValue, lang == AppLang.En ? "en" : "pl");
        }
        catch { /* nieistotne — działa sesyjnie */ }
    }

    // ---------- Słowniki ----------

    private static readonly Dictionary<string, string> Pl = new()
    {
        ["tray.noVolumes"] = "Brak podłączonych nośników USB.",
        ["tray.autoBackup"] = "Automatyczny backup po podłączeniu",
        ["tray.refresh"] = "Odśwież listę nośników",
        ["tray.settings"] = "Ustawienia…",
        ["tray.log"] = "Dziennik…",
        ["tray.help"] = "Pomoc…",
        ["tray.quit"] = "Zakończ",
        ["tray.configure"] = "Konfiguruj…",
        ["tray.configureNew"] = "Skonfiguruj…",
        ["tray.backupNow"] = "Backup teraz",
        ["tray.eject"] = "Wysuń nośnik",
        ["tray.tooltipIdle"] = "BackupUSB",
        ["tray.tooltipRunning"] = "BackupUSB — backup w toku…",

        ["status.unconfigured"] = "nieskonfigurowany",
        ["status.ready"] = "gotowy • {0}",
        ["status.running"] = "backup… {0}",
        ["status.preparing"] = "przygotowywanie…",
        ["status.done"] = "✓ {0}",
        ["status.failed"] = "✗ {0}",
        ["status.failedCount"] = "{0} błędów",

        ["mode.sync.label"] = "Synchronizacja (aktualna kopia)",
        ["mode.dated.label"] = "Backup z datą (snapshot)",
        ["mode.sync.short"] = "synchronizacja",
        ["mode.dated.short"] = "backup z datą",

        ["summary.files"] = "{0} plików",
        ["summary.unchanged"] = "{0} bez zmian",
        ["summary.deleted"] = "{0} usuniętych",

        ["log.configSaved"] = "Zapisano konfigurację na nośniku.",
        ["log.configSaveError"] = "Błąd zapisu konfiguracji: {0}",
        ["log.configRemoved"] = "Usunięto konfigurację z nośnika.",
        ["log.backupStarted"] = "Backup rozpoczęty ({0}).",
        ["log.done"] = "Gotowe: {0}.",
        ["log.doneErrors"] = "Zakończono z błędami: {0}. Błędów: {1}.",
        ["log.ejected"] = "Nośnik wysunięty.",
        ["log.ejectFailed"] = "Nie udało się wysunąć: {0}",

        ["err.ejectBusy"] = "Trwa backup — poczekaj na jego zakończenie przed wysunięciem.",
        ["err.ejectFailedFull"] = "Nie udało się wysunąć {0}: {1}",
        ["err.launchAtLogin"] = "Nie udało się zmienić autostartu: {0}",

        ["notif.started"] = "Rozpoczęto backup ({0})…",
        ["notif.titleErrors"] = "BackupUSB — {0} (z błędami)",
        ["notif.bodyErrors"] = "{0}. Błędów: {1}.",

        ["cfg.title"] = "BackupUSB — Konfiguracja nośnika",
        ["cfg.sources"] = "Co kopiować z nośnika",
        ["cfg.sourcesHint"] = "Foldery i pliki wskazane względem głównego katalogu nośnika.",
        ["cfg.addFolders"] = "Dodaj foldery…",
        ["cfg.addFiles"] = "Dodaj pliki…",
        ["cfg.wholeDrive"] = "Cały nośnik",
        ["cfg.removeSelected"] = "Usuń zaznaczone",
        ["cfg.destination"] = "Dokąd na tym komputerze",
        ["cfg.choose"] = "Wybierz…",
        ["cfg.destHint"] = "Powstanie podfolder z nazwą nośnika; w trybie z datą dodatkowo podfolder z dzisiejszą datą.",
        ["cfg.mode"] = "Tryb kopii",
        ["cfg.options"] = "Opcje",
        ["cfg.autoRun"] = "Uruchamiaj automatycznie po podłączeniu nośnika",
        ["cfg.mirror"] = "Usuwaj z kopii pliki skasowane na nośniku (pełne lustro)",
        ["cfg.mirrorWarn"] = "⚠ Uwaga: usunięcie pliku z nośnika usunie go także z kopii.",
        ["cfg.removeConfig"] = "Usuń konfigurację",
        ["cfg.save"] = "Zapisz",
        ["cfg.saveRun"] = "Zapisz i uruchom",
        ["cfg.folderDlg"] = "Wybierz folder na nośniku: {0}",
        ["cfg.filesDlg"] = "Wybierz pliki na nośniku: {0}",
        ["cfg.destDlg"] = "Wybierz folder na tym komputerze, w którym ma powstawać kopia.",
        ["cfg.notOnDrive"] = "Element {0} nie leży na tym nośniku.",

        ["set.title"] = "Ustawienia BackupUSB",
        ["set.tabGeneral"] = "Ogólne",
        ["set.tabLog"] = "Dziennik",
        ["set.behavior"] = "Zachowanie",
        ["set.launchAtLogin"] = "Uruchamiaj BackupUSB przy logowaniu",
        ["set.autoBackup"] = "Automatyczny backup po podłączeniu nośnika",
        ["set.notify"] = "Powiadomienia o zakończeniu backupu",
        ["set.language"] = "Język",
        ["set.footer"] = "Konfiguracja każdego nośnika (co i dokąd kopiować) zapisywana jest w ukrytym pliku {0} w jego głównym katalogu.",
        ["set.about"] = "O programie",
        ["set.support"] = "Wsparcie",
        ["set.ourApps"] = "Nasze aplikacje",

        ["tray.checkUpdates"] = "Sprawdź aktualizacje…",
        ["tray.updateAvailable"] = "⬆ Dostępna wersja {0} — zaktualizuj",
        ["set.updates"] = "Aktualizacje",
        ["set.updateCurrent"] = "Zainstalowana wersja: {0}",
        ["set.updateAvailable"] = "Dostępna nowa wersja: {0}",
        ["set.updateUpToDate"] = "Masz najnowszą wersję.",
        ["set.updateChecking"] = "Sprawdzanie…",
        ["set.checkNow"] = "Sprawdź teraz",
        ["upd.errorCheck"] = "Nie udało się sprawdzić aktualizacji (brak połączenia?).",
        ["upd.win.title"] = "Aktualizacja — BackupUSB",
        ["upd.win.header"] = "Dostępna jest nowa wersja BackupUSB.",
        ["upd.win.info"] = "Wersja {0} jest już dostępna (masz {1}). Pobrać ją teraz?",
        ["upd.win.notes"] = "Opis zmian:",
        ["upd.win.skip"] = "Pomiń tę wersję",
        ["upd.win.remind"] = "Przypomnij później",
        ["upd.win.install"] = "Zainstaluj aktualizację",
        ["upd.win.downloadTitle"] = "Pobieranie aktualizacji",
        ["upd.win.cancel"] = "Anuluj",
        ["upd.win.installRelaunch"] = "Zainstaluj i uruchom ponownie",
        ["upd.win.checkingTitle"] = "Sprawdzanie aktualizacji",
        ["upd.win.checking"] = "Sprawdzanie aktualizacji…",
        ["upd.msg.upToDate"] = "Masz najnowszą wersję.",
        ["upd.msg.skipped"] = "Ta wersja została pominięta.",
        ["upd.msg.newVersion"] = "Dostępna nowa wersja",
        ["upd.msg.downloadError"] = "Błąd pobierania",
        ["upd.msg.moreInfo"] = "Więcej informacji",
        ["upd.msg.downloadComplete"] = "Pobieranie zakończone",
        ["upd.msg.downloading"] = "Pobieranie {0}…",
        ["upd.msg.canceling"] = "Anulowanie pobierania…",

        ["tray.license"] = "Licencja…",
        ["lic.window"] = "Licencja — BackupUSB",
        ["lic.section"] = "Licencja",
        ["lic.open"] = "Otwórz okno licencji…",
        ["lic.banner.trial"] = "Wersja próbna — pozostało dni: {0}",
        ["lic.banner.grace"] = "Trial wygasł — auto-backup wstrzymany, dni do blokady: {0}",
        ["lic.banner.locked"] = "Licencja wygasła — backupy zablokowane",
        ["lic.banner.offline"] = "Licencja pełna (offline) — dni tolerancji: {0}",
        ["lic.status.full"] = "LICENCJA PEŁNA",
        ["lic.activate.title"] = "Aktywacja",
        ["lic.email"] = "E-mail konta sklepu",
        ["lic.password"] = "Hasło konta sklepu",
        ["lic.activate.help"] = "Użyj e-maila i hasła konta z naszego sklepu, w którym kupiłeś licencję. Ta sama licencja działa na macOS i na Windows.",
        ["lic.buy"] = "Kup licencję",
        ["lic.swap"] = "Przenieś na tę maszynę",
        ["lic.activateBtn"] = "Aktywuj",
        ["lic.activating"] = "Łączenie z serwerem aktywacji…",
        ["lic.ok"] = "Licencja aktywowana. Dziękujemy!",
        ["lic.errCreds"] = "Błędny e-mail lub hasło konta sklepu.",
        ["lic.errBound"] = "Licencja jest przypisana do innej maszyny. Użyj „Przenieś na tę maszynę”.",
        ["lic.errOffline"] = "Brak połączenia z serwerem. Sprawdź internet i spróbuj ponownie.",
        ["lic.errNotBuy"] = "Konto OK, ale nie widzę aktywnej licencji na ten produkt. Sprawdź, czy zakup jest opłacony i przypisany do tego konta.",
        ["lic.errTooMany"] = "Wykorzystano limit aktywacji (3). Napisz na support@vendor.example.",
        ["lic.errServer"] = "Serwer odrzucił aktywację (kod: {0}).",
        ["lic.identifiers"] = "Identyfikatory",
        ["lic.appId"] = "ID aplikacji",
        ["lic.machineId"] = "ID instalacji",
        ["lic.account"] = "Konto",
        ["lic.release"] = "Zwolnij licencję na tym komputerze",
        ["lic.release.help"] = "Usuwa licencję z TEGO komputera — przyda się przed jego sprzedażą lub przeinstalowaniem. Miejsce pozostaje przypisane w sklepie, dopóki nie przejmie go inna maszyna przyciskiem „Przenieś na tę maszynę”. Tu możesz aktywować ponownie tym samym kontem.",
        ["lic.release.confirm"] = "Zwolnić licencję na tym komputerze?\n\nAplikacja przestanie tu działać w wersji pełnej. Wersja próbna NIE zostanie odnowiona — wróci do stanu sprzed aktywacji.",
        ["lic.release.done"] = "Licencja zwolniona na tym komputerze.",
        ["lic.blocked.locked"] = "Backup zablokowany — wymagana aktywacja licencji.",
        ["lic.blocked.auto"] = "Auto-backup wstrzymany (trial wygasł). Uruchom ręcznie lub aktywuj licencję.",

        ["help.title"] = "Pomoc — BackupUSB",
        ["help.intro"] = "BackupUSB automatycznie kopiuje zawartość nośników USB na ten komputer — po samym podłączeniu. Kierunek jest zawsze jednokierunkowy: nośnik → komputer.",
        ["help.start.h"] = "Jak zacząć",
        ["help.start.b"] = "1. Podłącz nośnik USB — pojawi się w menu ikony w zasobniku.\n2. Rozwiń nośnik i wybierz „Skonfiguruj…”.\n3. Wskaż, co kopiować (foldery/pliki lub „Cały nośnik”) oraz folder docelowy na komputerze.\n4. Wybierz tryb i kliknij „Zapisz” albo „Zapisz i uruchom” (od razu robi pierwszą kopię).",
        ["help.modes.h"] = "Tryby kopii",
        ["help.modes.b"] = "• Synchronizacja — jedna aktualna kopia; kopiowane są tylko pliki nowe i zmienione. Opcja „pełne lustro” dodatkowo usuwa z kopii pliki skasowane na nośniku.\n• Backup z datą — osobny folder z dzisiejszą datą (snapshot); kilka uruchomień tego samego dnia dopełnia ten sam folder.",
        ["help.auto.h"] = "Automatyzacja",
        ["help.auto.b"] = "• „Automatyczny backup po podłączeniu” (menu) uruchamia kopiowanie zaraz po podłączeniu skonfigurowanego nośnika.\n• „Uruchamiaj przy logowaniu” (Ustawienia) sprawia, że aplikacja startuje razem z Windows.",
        ["help.notes.h"] = "Dobrze wiedzieć",
        ["help.notes.b"] = "• Na nośniku zapisywany jest tylko ukryty plik konfiguracji .backupusb.json — reszty danych aplikacja na nim nie rusza.\n• Wykrywane są nośniki wymienne (pendrive’y). Jeśli nośnik się nie pojawia, użyj „Odśwież listę nośników”.\n• Postęp i ewentualne błędy zobaczysz w oknie „Dziennik”.",
        ["help.contact.h"] = "Pomoc i kontakt",

        ["log.empty"] = "Brak zdarzeń.",
        ["log.emptyDesc"] = "Tu pojawią się informacje o backupach i ewentualne błędy.",
        ["log.errorDetails"] = "Szczegóły błędów ({0}):",
        ["log.moreProblems"] = "…i {0} więcej problemów",

        // Rozpoznane błędy silnika (reason/suggestion)
        ["eng.srcMissing.reason"] = "Źródło nie istnieje na nośniku.",
        ["eng.srcMissing.suggestion"] = "Sprawdź, czy ten folder/plik nadal jest na nośniku, lub usuń go z konfiguracji.",
        ["eng.copyFailed"] = "Nie udało się skopiować pliku.",
        ["eng.mirrorDeleteFailed"] = "Nie udało się usunąć z kopii pliku skasowanego na nośniku.",
        ["eng.noPerm.reason"] = "Brak uprawnień do pliku lub miejsca docelowego.",
        ["eng.noPerm.suggestion"] = "Sprawdź uprawnienia do folderu docelowego (prawy klik → Właściwości → Zabezpieczenia) lub wybierz inny folder. Pliki „tylko do odczytu” również mogą blokować nadpisanie.",
        ["eng.pathTooLong.reason"] = "Za długa nazwa pliku lub ścieżka.",
        ["eng.pathTooLong.suggestion"] = "Skróć ścieżkę folderu docelowego albo włącz długie ścieżki w Windows.",
        ["eng.gone.reason"] = "Plik zniknął podczas kopiowania.",
        ["eng.gone.suggestion"] = "Zwykle nieszkodliwe — plik został usunięty lub przeniesiony w trakcie backupu.",
        ["eng.readOnly.reason"] = "Miejsce docelowe jest tylko do odczytu.",
        ["eng.readOnly.suggestion"] = "Wybierz zapisywalny folder. Nośnik z włączoną blokadą zapisu bywa tylko do odczytu.",
        ["eng.diskFull.reason"] = "Za mało miejsca na dysku docelowym.",
        ["eng.diskFull.suggestion"] = "Zwolnij miejsce w folderze backupu albo wskaż inny dysk.",
        ["eng.inUse.reason"] = "Plik jest w użyciu przez inny program.",
        ["eng.inUse.suggestion"] = "Zamknij aplikację korzystającą z pliku i uruchom backup ponownie.",
        ["eng.io.reason"] = "Błąd odczytu/zapisu — możliwe uszkodzenie nośnika.",
        ["eng.io.suggestion"] = "Sprawdź dysk: kliknij go prawym przyciskiem → Właściwości → Narzędzia → Sprawdź.",

        // Wysuwanie
        ["eject.badDrive"] = "Nieprawidłowy nośnik: {0}",
        ["eject.cantOpen"] = "Nie można otworzyć nośnika do wysunięcia.",
        ["eject.busy"] = "Nośnik jest w użyciu — zamknij otwarte pliki/okna i spróbuj ponownie.",
        ["eject.denied"] = "System nie pozwolił wysunąć tego nośnika.",

        // Anonimowy wolumin (pozycja w menu, gdy nośnik nie ma etykiety/nazwy)
        ["vol.unnamed"] = "Dysk ({0})",
        ["vol.capacity"] = "{0} wolne z {1}",
    };

    /// <summary>
    /// English texts, chosen by T whenever the current language is En. Keys are looked up by exact,
    /// case-sensitive match, so they must be spelled exactly as in the Polish dictionary.
    /// Placeholders must keep the same indexes, because callers pass one argument list regardless
    /// of language. A key present only in the Polish table shows up as the raw key in English mode.
    /// Entries use the indexer form, so a repeated key keeps the last text instead of throwing.
    /// </summary>
    private static readonly Dictionary<string, string> En = new()
    {
        ["tray.noVolumes"] = "No USB drives connected.",
        ["tray.autoBackup"] = "Automatic backup on connect",
        ["tray.refresh"] = "Refresh drive list",
        ["tray.settings"] = "Settings…",
        ["tray.log"] = "Activity log…",
        ["tray.help"] = "Help…",
        ["tray.quit"] = "Quit",
        ["tray.configure"] = "Configure…",
        ["tray.configureNew"] = "Set up…",
        ["tray.backupNow"] = "Back up now",
        ["tray.eject"] = "Eject drive",
        ["tray.tooltipIdle"] = "BackupUSB",
        ["tray.tooltipRunning"] = "BackupUSB — backup in progress…",

        ["status.unconfigured"] = "not configured",
        ["status.ready"] = "ready • {0}",
        ["status.running"] = "backup… {0}",
        ["status.preparing"] = "preparing…",
        ["status.done"] = "✓ {0}",
        ["status.failed"] = "✗ {0}",
        ["status.failedCount"] = "{0} errors",

        ["mode.sync.label"] = "Sync (current copy)",
        ["mode.dated.label"] = "Dated backup (snapshot)",
        ["mode.sync.short"] = "sync",
        ["mode.dated.short"] = "dated backup",

        ["summary.files"] = "{0} files",
        ["summary.unchanged"] = "{0} unchanged",
        ["summary.deleted"] = "{0} deleted",

        ["log.configSaved"] = "Configuration saved to the drive.",
        ["log.configSaveError"] = "Configuration save error: {0}",
        ["log.configRemoved"] = "Configuration removed from the drive.",
        ["log.backupStarted"] = "Backup started ({0}).",
        ["log.done"] = "Done: {0}.",
        ["log.doneErrors"] = "Finished with errors: {0}. Errors: {1}.",
        ["log.ejected"] = "Drive ejected.",
        ["log.ejectFailed"] = "Could not eject: {0}",

        ["err.ejectBusy"] = "Backup in progress — wait for it to finish before ejecting.",
        ["err.ejectFailedFull"] = "Could not eject {0}: {1}",
        ["err.launchAtLogin"] = "Could not change autostart: {0}",

        ["notif.started"] = "Backup started ({0})…",
        ["notif.titleErrors"] = "BackupUSB — {0} (with errors)",
        ["notif.bodyErrors"] = "{0}. Errors: {1}.",

        ["cfg.title"] = "BackupUSB — Drive configuration",
        ["cfg.sources"] = "What to copy from the drive",
        ["cfg.sourcesHint"] = "Folders and files specified relative to the drive root.",
        ["cfg.addFolders"] = "Add folders…",
        ["cfg.addFiles"] = "Add files…",
        ["cfg.wholeDrive"] = "Whole drive",
        ["cfg.removeSelected"] = "Remove selected",
        ["cfg.destination"] = "Where on this PC",
        ["cfg.choose"] = "Choose…",
        ["cfg.destHint"] = "A subfolder named after the drive is created; in dated mode also a subfolder with today's date.",
        ["cfg.mode"] = "Copy mode",
        ["cfg.options"] = "Options",
        ["cfg.autoRun"] = "Run automatically when the drive is connected",
        ["cfg.mirror"] = "Delete from the copy files removed on the drive (full mirror)",
        ["cfg.mirrorWarn"] = "⚠ Warning: deleting a file on the drive also deletes it from the copy.",
        ["cfg.removeConfig"] = "Remove configuration",
        ["cfg.save"] = "Save",
        ["cfg.saveRun"] = "Save and run",
        ["cfg.folderDlg"] = "Choose a folder on the drive: {0}",
        ["cfg.filesDlg"] = "Choose files on the drive: {0}",
        ["cfg.destDlg"] = "Choose a folder on this PC where the copy will be created.",
        ["cfg.notOnDrive"] = "Item {0} is not on this drive.",

        ["set.title"] = "BackupUSB Settings",
        ["set.tabGeneral"] = "General",
        ["set.tabLog"] = "Activity log",
        ["set.behavior"] = "Behavior",
        ["set.launchAtLogin"] = "Launch BackupUSB at login",
        ["set.autoBackup"] = "Automatic backup when a drive is connected",
        ["set.notify"] = "Notifications when a backup finishes",
        ["set.language"] = "Language",
        ["set.footer"] = "Each drive's configuration (what and where to copy) is stored in a hidden {0} file at its root.",
        ["set.about"] = "About",
        ["set.support"] = "Support",
        ["set.ourApps"] = "Our apps",

        ["tray.checkUpdates"] = "Check for updates…",
        ["tray.updateAvailable"] = "⬆ Version {0} available — update",
        ["set.updates"] = "Updates",
        ["set.updateCurrent"] = "Installed version: {0}",
        ["set.updateAvailable"] = "New version available: {0}",
        ["set.updateUpToDate"] = "You're on the latest version.",
        ["set.updateChecking"] = "Checking…",
        ["set.checkNow"] = "Check now",
        ["upd.errorCheck"] = "Could not check for updates (no connection?).",
        ["upd.win.title"] = "BackupUSB Update",
        ["upd.win.header"] = "A new version of BackupUSB is available.",
        ["upd.win.info"] = "Version {0} is now available (you have {1}). Download it now?",
        ["upd.win.notes"] = "Release notes:",
        ["upd.win.skip"] = "Skip this version",
        ["upd.win.remind"] = "Remind me later",
        ["upd.win.install"] = "Install update",
        ["upd.win.downloadTitle"] = "Downloading update",
        ["upd.win.cancel"] = "Cancel",
        ["upd.win.installRelaunch"] = "Install and relaunch",
        ["upd.win.checkingTitle"] = "Checking for updates",
        ["upd.win.checking"] = "Checking for updates…",
        ["upd.msg.upToDate"] = "You are on the latest version.",
        ["upd.msg.skipped"] = "This version has been skipped.",
        ["upd.msg.newVersion"] = "New version available",
        ["upd.msg.downloadError"] = "Download error",
        ["upd.msg.moreInfo"] = "More information",
        ["upd.msg.downloadComplete"] = "Download complete",
        ["upd.msg.downloading"] = "Downloading {0}…",
        ["upd.msg.canceling"] = "Canceling download…",
        ["tray.license"] = "License…",
        ["lic.window"] = "BackupUSB License",
        ["lic.section"] = "License",
        ["lic.open"] = "Open license window…",
        ["lic.banner.trial"] = "Trial — {0} days left",
        ["lic.banner.grace"] = "Trial expired — auto-backup paused, {0} days until lock",
        ["lic.banner.locked"] = "License expired — backups locked",
        ["lic.banner.offline"] = "Full license (offline) — {0} days of grace",
        ["lic.status.full"] = "FULL LICENSE",
        ["lic.activate.title"] = "Activation",
        ["lic.email"] = "Shop account e-mail",
        ["lic.password"] = "Shop account password",
        ["lic.activate.help"] = "Use the e-mail and password of the shop account you bought the license with. The same license works on macOS and Windows.",
        ["lic.buy"] = "Buy a license",
        ["lic.swap"] = "Move to this machine",
        ["lic.activateBtn"] = "Activate",
        ["lic.activating"] = "Contacting activation server…",
        ["lic.ok"] = "License activated. Thank you!",
        ["lic.errCreds"] = "Wrong shop account e-mail or password.",
        ["lic.errBound"] = "The license is bound to another machine. Use ‘Move to this machine’.",
        ["lic.errOffline"] = "No connection to the server. Check your internet and try again.",
        ["lic.errNotBuy"] = "Account OK, but no active license for this product. Check that the purchase is paid and tied to this account.",
        ["lic.errTooMany"] = "Activation limit reached (3). Contact support@vendor.example.",
        ["lic.errServer"] = "Server rejected activation (code: {0}).",
        ["lic.identifiers"] = "Identifiers",
        ["lic.appId"] = "Application ID",
        ["lic.machineId"] = "Installation ID",
        ["lic.account"] = "Account",
        ["lic.release"] = "Release license on this computer",
        ["lic.release.help"] = "Removes the license from THIS computer — useful before selling or reinstalling it. The seat stays assigned in the shop until another machine takes it over with ‘Move to this machine’. You can activate here again with the same account.",
        ["lic.release.confirm"] = "Release the license on this computer?\n\nThe app will stop running as a full version here. The trial will NOT be renewed — it returns to its state before activation.",
        ["lic.release.done"] = "License released on this computer.",
        ["lic.blocked.locked"] = "Backup blocked — license activation required.",
        ["lic.blocked.auto"] = "Auto-backup paused (trial expired). Run manually or activate a license.",

        ["help.title"] = "Help — BackupUSB",
        ["help.intro"] = "BackupUSB automatically copies the contents of USB drives to this PC — as soon as you plug one in. The direction is always one-way: drive → PC.",
        ["help.start.h"] = "Getting started",
        ["help.start.b"] = "1. Plug in a USB drive — it appears in the tray icon menu.\n2. Expand the drive and choose “Set up…”.\n3. Pick what to copy (folders/files or “Whole drive”) and the destination folder on the PC.\n4. Choose a mode and click “Save” or “Save and run” (runs the first copy right away).",
        ["help.modes.h"] = "Copy modes",
        ["help.modes.b"] = "• Sync — a single current copy; only new and changed files are copied. The “full mirror” option also deletes from the copy files removed on the drive.\n• Dated backup — a separate folder named with today's date (snapshot); several runs on the same day fill the same folder.",
        ["help.auto.h"] = "Automation",
        ["help.auto.b"] = "• “Automatic backup on connect” (menu) starts copying as soon as a configured drive is connected.\n• “Launch at login” (Settings) makes the app start together with Windows.",
        ["help.notes.h"] = "Good to know",
        ["help.notes.b"] = "• Only a hidden .backupusb.json configuration file is written to the drive — the app touches nothing else on it.\n• Removable drives (USB sticks) are detected. If a drive doesn't appear, use “Refresh drive list”.\n• Progress and any errors are shown in the “Activity log” window.",
        ["help.contact.h"] = "Help and contact",

        ["log.empty"] = "No events.",
        ["log.emptyDesc"] = "Backup information and any errors will appear here.",
        ["log.errorDetails"] = "Error details ({0}):",
        ["log.moreProblems"] = "…and {0} more problems",

        // Rozpoznane błędy silnika (reason/suggestion)
        ["eng.srcMissing.reason"] = "Source does not exist on the drive.",
        ["eng.srcMissing.suggestion"] = "Check that this folder/file is still on the drive, or remove it from the configuration.",
        ["eng.copyFailed"] = "Could not copy the file.",
        ["eng.mirrorDeleteFailed"] = "Could not delete from the copy a file removed on the drive.",
        ["eng.noPerm.reason"] = "No permission to the file or destination.",
        ["eng.noPerm.suggestion"] = "Check permissions for the destination folder (right-click → Properties → Security) or choose another folder. Read-only files can also block overwriting.",
        ["eng.pathTooLong.reason"] = "File name or path too long.",
        ["eng.pathTooLong.suggestion"] = "Shorten the destination folder path or enable long paths in Windows.",
        ["eng.gone.reason"] = "The file disappeared during copying.",
        ["eng.gone.suggestion"] = "Usually harmless — the file was deleted or moved during the backup.",
        ["eng.readOnly.reason"] = "The destination is read-only.",
        ["eng.readOnly.suggestion"] = "Choose a writable folder. A drive with the write-lock switch on can be read-only.",
        ["eng.diskFull.reason"] = "Not enough space on the destination drive.",
        ["eng.diskFull.suggestion"] = "Free up space in the backup folder or choose another drive.",
        ["eng.inUse.reason"] = "The file is in use by another program.",
        ["eng.inUse.suggestion"] = "Close the application using the file and run the backup again.",
        ["eng.io.reason"] = "Read/write error — the drive may be damaged.",
        ["eng.io.suggestion"] = "Check the drive: right-click it → Properties → Tools → Check.",

        // Eject
        ["eject.badDrive"] = "Invalid drive: {0}",
        ["eject.cantOpen"] = "Could not open the drive for ejection.",
        ["eject.busy"] = "The drive is in use — close open files/windows and try again.",
        ["eject.denied"] = "The system did not allow ejecting this drive.",

        // Anonymous volume (menu label when a drive has no label/name)
        ["vol.unnamed"] = "Drive ({0})",
        ["vol.capacity"] = "{0} free of {1}",
    };
}
