/*
 * Snapshots the Plugins folder beside the application content before an update and copies it back
 * once the target version runs, with a second path that adopts a plugin copy kept in the temp
 * directory. BackupPlugins builds a complete snapshot in a staging directory and swaps it into a
 * sibling backup directory, whose transaction marker records an Id and the source and target
 * versions; RestorePlugins copies it back only when the installed version equals that target.
 * Every public entry point holds a machine-wide mutex derived from the installation root, and the
 * temp-directory path also takes a second mutex derived from the temp directory. Durable JSON
 * files (a candidate, its retired copy, a claim, an ownership receipt and a completion receipt)
 * carry progress across crashes, so the next call re-runs or skips each step instead of starting
 * over. Finished snapshots are renamed to a '.completed-' name before deletion, so a new backup
 * never has to overwrite one that is still being cleaned up.
 */
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ServiceApp;
using Velopack;
using Velopack.Locators;

namespace ServiceApp.Infrastructure;

public static class PluginBackupManager
{
    /// <summary>
    /// All names below live in the application root, the parent of the content directory, except
    /// three: the marker and the completion receipt sit inside the backup directory, and the
    /// ownership receipt sits inside the temp-directory copy.
    /// </summary>
    const string BackupName = ".serviceapp-plugin-backup";
    const string MarkerName = "transaction.json";
    const string LegacyCandidateName = ".serviceapp-legacy-restore.json";
    const string LegacyRetiredName = ".serviceapp-legacy-retired.json";
    const string LegacyClaimName = ".serviceapp-legacy-claim.json";
    const string LegacyReceiptName = ".serviceapp-legacy-owner.json";
    const string CompletionName = ".serviceapp-plugin-completed.json";

    /// <summary>
    /// Resolves the full content path and takes its parent, so content directory C:\App\current
    /// yields C:\App\.serviceapp-plugin-backup. A content directory at a drive root has no parent
    /// and throws, so every entry point fails before any lock is taken.
    /// </summary>
    internal static string GetBackupPath(string contentDir) =>
        Directory.GetParent(Path.GetFullPath(contentDir))?.FullName is { } appRoot
            ? Path.Combine(appRoot, BackupName)
            : throw new InvalidOperationException("No application root.");

    /// <summary>
    /// Transaction is the marker inside each snapshot, and ReadTransaction rejects blank fields and
    /// equal versions. The claim and the two receipts are matched by Id against that transaction,
    /// while the candidate only carries a version that is checked against the installed one.
    /// </summary>
    sealed record Transaction(string Id, string SourceVersion, string TargetVersion);
    sealed record LegacyClaim(string Id, string TargetVersion, string ClaimedPath);
    sealed record LegacyReceipt(string Id, string BackupPath, string TargetVersion);
    sealed record CompletionReceipt(string Id, string TargetVersion);
    sealed record LegacyCandidate(string Id, string Version);

    /// <summary>
    /// Returns a mutex that is already acquired and owned by the caller, who must call ReleaseMutex
    /// in a finally block and dispose it. The name hashes the upper-cased installation root, so
    /// paths that differ only in case share one lock. The hex digest also keeps backslashes out of
    /// the name, and the Global prefix makes the lock visible across sessions. Passing the
    /// temp-directory copy path hashes the temp directory instead, which gives the legacy restore
    /// its second lock.
    /// </summary>
    static Mutex AcquireInstallationLock(string backup)
    {
        var installationRoot = Path.GetDirectoryName(backup)!;
        var sanitized = Convert.ToHexString(
            SHA256.HashData(Encoding.UTF8.GetBytes(installationRoot.ToUpperInvariant())));
        var mutex = new Mutex(false, @"Global\ServiceAppPluginBackup-" + sanitized);
        try
        {
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // Fail-safe recovery owns the same protocol and can safely proceed.
            }

            return mutex;
        }
        catch
        {
            // Any failure other than an abandoned-mutex report closes the handle here, because the
            // caller never receives it.
            mutex.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Uses the installed version as the source, and an uninstalled locator throws before any lock
    /// is taken. The caller supplies the target, which must differ from the installed version.
    /// </summary>
    public static void BackupPlugins(VelopackLocator locator, string targetVersion)
    {
        var contentDir = locator.AppContentDir;
        var sourceVersion = locator.CurrentlyInstalledVersion?.ToString()
            ?? throw new InvalidOperationException("Application is not installed.");
        BackupPlugins(contentDir, sourceVersion, targetVersion);
    }

    internal static void BackupPlugins(
        string contentDir,
        string sourceVersion,
        string targetVersion,
        Func<string, FileAttributes>? getAttributes = null,
        Action<string, string>? copyDirectory = null)
    {
        // Blank or equal versions would produce a marker that ReadTransaction later rejects, so
        // they fail early. For example, source 1.2.0 with target 1.2.0 is refused.
        if (string.IsNullOrWhiteSpace(sourceVersion)
            || string.IsNullOrWhiteSpace(targetVersion)
            || string.Equals(sourceVersion, targetVersion, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Distinct source and target versions are required.");
        var backup = GetBackupPath(contentDir);
        using var mutex = AcquireInstallationLock(backup);
        try
        {
            // The attribute probe and the directory copier can be injected, and both default to
            // the real file system.
            BackupPluginsLocked(contentDir, sourceVersion, targetVersion, backup,
                getAttributes ?? File.GetAttributes,
                copyDirectory ?? ((source, destination) => CopyDirectory(source, destination)));
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    static void BackupPluginsLocked(
        string contentDir,
        string sourceVersion,
        string targetVersion,
        string backup,
        Func<string, FileAttributes> getAttributes,
        Action<string, string> copyDirectory)
    {
        // While a claim file exists, the temp-directory restore owns the backup slot and checks
        // its Id, so a new snapshot would conflict with it. The claim is deleted only after that
        // restore finishes.
        if (Exists(GetClaimPath(backup), false, getAttributes))
            throw new IOException("Legacy plugin restore claim must be reconciled before another update.");
        var plugins = Path.Combine(contentDir, "Plugins");
        // An existing snapshot may be replaced only by a backup from its own source version, or
        // from its target version once it carries a completion receipt. For example, with a
        // 1.0→2.0 marker, a backup from 1.0 is allowed, one from 2.0 is allowed only after
        // restore, and one from 3.0 throws.
        if (Directory.Exists(backup))
        {
            var existing = ReadTransaction(backup);
            // If downgrade completed before its old process exited, the snapshot remains the
            // current installed version's only restore source and must be consumed first.
            if (string.Equals(sourceVersion, existing.TargetVersion, StringComparison.OrdinalIgnoreCase)
                && !HasCompletionReceipt(backup, existing, getAttributes))
                throw new IOException("Plugin backup is pending restoration for the installed version.");
            if (!string.Equals(sourceVersion, existing.SourceVersion, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(sourceVersion, existing.TargetVersion, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Plugin backup belongs to an unrelated update.");
        }
        // Random suffixes keep concurrent or leftover staging and previous directories from
        // colliding, and finally removes both whatever the outcome.
        var staging = backup + ".staging-" + Guid.NewGuid().ToString("N");
        var previous = backup + ".previous-" + Guid.NewGuid().ToString("N");
        try
        {
            Directory.CreateDirectory(staging);
            var copy = Path.Combine(staging, "Plugins");
            // File.Exists and Directory.Exists collapse permission and parent failures to false.
            // GetAttributes exposes those broken plugin paths instead of synthesizing an empty
            // snapshot that could later overwrite valid plugin data.
            try
            {
                // A missing Plugins folder yields an empty Plugins folder in the snapshot, so
                // restore later has a directory to copy. Any other probe failure, such as access
                // denied, propagates and aborts the backup.
                if ((getAttributes(plugins) & FileAttributes.Directory) == 0)
                    throw new IOException("Plugins path is a file.");
            }
            catch (FileNotFoundException)
            {
                Directory.CreateDirectory(copy);
            }
            catch (DirectoryNotFoundException)
            {
                Directory.CreateDirectory(copy);
            }
            // The copy directory exists here only when the missing-folder case created it, so the
            // real folder is copied only when it exists.
            if (!Directory.Exists(copy))
                copyDirectory(plugins, copy);
            // The marker is written after the plugin copy, so a staged directory without a marker
            // never becomes the backup, and each backup gets a fresh Id.
            File.WriteAllText(Path.Combine(staging, MarkerName), JsonSerializer.Serialize(new Transaction(Guid.NewGuid().ToString("N"), sourceVersion, targetVersion)));
            // The old snapshot is moved aside rather than deleted, and moved back if the final
            // rename fails, so the backup slot never holds a half-written snapshot.
            if (Directory.Exists(backup))
                Directory.Move(backup, previous);
            try
            {
                Directory.Move(staging, backup);
            }
            catch
            {
                if (Directory.Exists(previous)) Directory.Move(previous, backup);
                throw;
            }
        }
        finally
        {
            // After success, previous holds the replaced snapshot; after failure, staging holds
            // the partial copy. Both leftovers are deleted here.
            if (Directory.Exists(staging)) Directory.Delete(staging, true);
            if (Directory.Exists(previous)) Directory.Delete(previous, true);
        }
    }

    /// <summary>
    /// Does nothing when no installed version is known; otherwise restores into the content
    /// directory, with the fixed temp-directory copy as the legacy source.
    /// </summary>
    public static void RestorePlugins(VelopackLocator locator)
    {
        if (locator.CurrentlyInstalledVersion?.ToString() is { } installed)
        {
            RestorePlugins(locator.AppContentDir, installed, GetLegacyBackupPath());
        }
    }

    /// <summary>
    /// Records that the temp-directory copy may be restored once the given version is installed,
    /// and the restore path retires this candidate after acting on it.
    /// </summary>
    public static void MarkLegacyRestoreCandidate(VelopackLocator locator, string installedVersion)
        => MarkLegacyRestoreCandidate(locator.AppContentDir, installedVersion);

    internal static void MarkLegacyRestoreCandidate(string contentDir, string installedVersion)
    {
        var backup = GetBackupPath(contentDir);
        using var mutex = AcquireInstallationLock(backup);
        try
        {
            var candidate = Path.Combine(
                Path.GetDirectoryName(backup)!, LegacyCandidateName);
            // Each call writes a new Id, so the raw text never matches an earlier retired copy,
            // and the file is replaced atomically.
            WriteDurableJson(
                candidate,
                new LegacyCandidate(Guid.NewGuid().ToString("N"), installedVersion),
                true);

            // Deleting the retired file also clears a sticky '*' retirement, which would otherwise
            // make IsMatchingCandidate refuse every candidate.
            var retired = Path.Combine(Path.GetDirectoryName(candidate)!, LegacyRetiredName);
            if (File.Exists(retired))
                File.Delete(retired);
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// The copy lives in the user's temp directory, outside the installation, so its lock is keyed
    /// on the temp directory rather than the installation root.
    /// </summary>
    internal static string GetLegacyBackupPath()
        => Path.Combine(Path.GetTempPath(), "PrivoRio_ServiceApp_Plugins_Backup");

    /// <summary>
    /// Each overload fills in the real file-system operation for the next injectable parameter,
    /// ending at the full overload that also takes a move action and an attribute probe.
    /// </summary>
    internal static void RestorePlugins(
        string contentDir,
        string installedVersion,
        string legacyBackup)
        => RestorePlugins(contentDir, installedVersion, legacyBackup,
            File.Copy, Directory.Delete);

    internal static void RestorePlugins(
        string contentDir,
        string installedVersion,
        string legacyBackup,
        Action<string, string, bool> copyFile,
        Action<string, bool> deleteCompleted)
        => RestorePlugins(contentDir, installedVersion, legacyBackup,
            copyFile, deleteCompleted, Directory.Move);

    internal static void RestorePlugins(
        string contentDir,
        string installedVersion,
        string legacyBackup,
        Action<string, string, bool> copyFile,
        Action<string, bool> deleteCompleted,
        Action<string, string> moveDirectory,
        Func<string, FileAttributes>? getAttributes = null)
    {
        var getAttributesOrDefault = getAttributes ?? File.GetAttributes;
        var backup = GetBackupPath(contentDir);
        // The installation lock covers both branches, so no backup can replace the slot between
        // the claim check and the restore. A backup directory without a claim takes the ordinary
        // restore. A claim, or a missing backup, takes the temp-directory path, which returns
        // early when nothing applies.
        using var mutex = AcquireInstallationLock(backup);
        try
        {
            // A marker is not proof of completion. A crash after plugin copy but before
            // marker deletion is resumable for the matching installed version.
            // No marker can still be an interrupted legacy update.
            if (Exists(backup, true, getAttributesOrDefault)
                && !Exists(GetClaimPath(backup), false, getAttributesOrDefault))
                RestorePluginsLocked(contentDir, installedVersion, backup, legacyBackup,
                    copyFile, deleteCompleted, moveDirectory, getAttributesOrDefault);
            else
                RestoreLegacyPluginsLocked(contentDir, installedVersion, backup, legacyBackup,
                    copyFile, deleteCompleted, moveDirectory, getAttributesOrDefault);
        }
        finally
        {
            mutex.ReleaseMutex();
        }
    }

    /// <summary>
    /// Adopts the temp-directory copy as an ordinary snapshot with source 'legacy' and restores it.
    /// A claim file lets each crash point resume: the claim is written, the copy is renamed to its
    /// claimed path, the snapshot is built, the plugins are copied, the snapshot is retired, the
    /// claim is deleted and the directories are cleaned up. It runs only with a pending claim or
    /// with a candidate whose version matches the installed one.
    /// </summary>
    static void RestoreLegacyPluginsLocked(
        string contentDir,
        string installedVersion,
        string backup,
        string legacyBackup,
        Action<string, string, bool> copyFile,
        Action<string, bool> deleteCompleted,
        Action<string, string> moveDirectory,
        Func<string, FileAttributes> getAttributes)
    {
        var marker = Path.Combine(Path.GetDirectoryName(backup)!, LegacyCandidateName);
        var claimPath = GetClaimPath(backup);
        // Without a claim, only a matching candidate starts the process, and this check runs
        // before the temp-directory lock is taken.
        if (!Exists(claimPath, false, getAttributes)
            && !IsMatchingCandidate(marker, installedVersion, getAttributes))
            return;

        // The lock order is installation first and temp directory second, and the temp lock
        // serializes installations that share one temp-directory copy.
        using var legacyMutex = AcquireInstallationLock(legacyBackup);
        try
        {
            LegacyClaim claim;
            var hadClaim = Exists(claimPath, false, getAttributes);
            // Only the version a claim targets resumes it. Other versions return and leave the
            // claim in place, which keeps BackupPlugins blocked.
            if (hadClaim)
            {
                claim = ReadClaim(claimPath, legacyBackup);
                if (!string.Equals(claim.TargetVersion, installedVersion,
                        StringComparison.OrdinalIgnoreCase))
                    return;
            }
            else
            {
                // There is nothing to adopt when the temp copy is gone or the content already has
                // a Plugins folder, so the candidate is retired and later runs skip it.
                if (!Exists(legacyBackup, true, getAttributes)
                    || Exists(Path.Combine(contentDir, "Plugins"), true, getAttributes))
                {
                    RetireCandidate(marker, getAttributes);
                    return;
                }
                // A receipt inside the temp copy ties it to this installation's backup path and
                // target. Reusing its Id after a crash between receipt and claim keeps the
                // receipt, claim and claimed path consistent.
                var receiptPath = Path.Combine(legacyBackup, LegacyReceiptName);
                var hadReceipt = Exists(receiptPath, false, getAttributes);
                var id = hadReceipt
                    ? ReadReceipt(receiptPath, backup, installedVersion, getAttributes).Id
                    : Guid.NewGuid().ToString("N");
                if (!hadReceipt)
                    WriteDurableJson(receiptPath,
                        new LegacyReceipt(id, backup, installedVersion));
                claim = new LegacyClaim(id, installedVersion,
                    legacyBackup + ".claimed-" + id);
                // The claim is made durable before anything moves, and its claimed path is derived
                // from the Id, which ReadClaim rechecks on every later run.
                WriteDurableJson(claimPath, claim);
                RetireCandidate(marker, getAttributes);
            }

            // Completed directories carrying this claim's Id show that an earlier run already
            // restored and renamed the snapshot.
            var completed = Directory.GetDirectories(Path.GetDirectoryName(backup)!,
                Path.GetFileName(backup) + ".completed-" + claim.Id + "-*");
            var hasCompletionReceipt = false;
            // A snapshot in the slot must carry this claim's Id and the 'legacy' source, and a
            // snapshot from any other transaction throws rather than being consumed.
            if (Exists(backup, true, getAttributes))
            {
                var snapshot = ReadTransaction(backup, getAttributes);
                ValidateClaimTransaction(snapshot, claim);
                hasCompletionReceipt = HasCompletionReceipt(backup, snapshot, getAttributes);
            }
            foreach (var path in completed)
            {
                ValidateClaimTransaction(ReadTransaction(path, getAttributes), claim);
            }
            // Completed directories next to an unrestored snapshot with the same Id cannot be
            // reconciled automatically, so the method throws and keeps the claim.
            if (completed.Length > 0
                && Exists(backup, true, getAttributes)
                && !hasCompletionReceipt)
                throw new IOException("Pending plugin snapshot conflicts with completed legacy claim.");
            // For an already restored snapshot, a receipted one is retired first, then the claim
            // and the leftover directories are deleted. If that rename fails, the method returns
            // with the claim intact, and the next run repeats this branch.
            if (hasCompletionReceipt || completed.Length > 0)
            {
                if (hasCompletionReceipt)
                {
                    if (!TryRetireCompleted(backup, claim.Id, moveDirectory,
                            out var retired))
                        return;
                    completed = completed.Append(retired).ToArray();
                }
                // Directories are deleted only after the claim is gone. Deleting them first and
                // then failing to delete the claim would leave a claim whose claimed path is
                // missing, and the activation check below would throw.
                if (TryDeleteClaim(claimPath))
                    CleanupLegacyClaim(claim, completed, deleteCompleted);
                return;
            }

            // A missing claimed directory may mean the receiptless rename succeeded just
            // before the crash. The receipt records the intended activation path.
            if (!Exists(backup, true, getAttributes))
            {
                // The receipt travels with the renamed directory, so after activation it is read
                // from the claimed path.
                var receiptPath = Path.Combine(claim.ClaimedPath, LegacyReceiptName);
                if (!Exists(claim.ClaimedPath, true, getAttributes))
                {
                    // When neither the claimed path nor a temp copy owned by this claim exists,
                    // the method throws instead of building an empty snapshot.
                    if (!Exists(legacyBackup, true, getAttributes)
                        || !string.Equals(ReadReceipt(Path.Combine(legacyBackup,
                                LegacyReceiptName), backup, installedVersion,
                                getAttributes).Id, claim.Id, StringComparison.Ordinal))
                        throw new IOException("Claimed legacy plugin backup is missing.");
                    Directory.Move(legacyBackup, claim.ClaimedPath);
                }
                if (!string.Equals(ReadReceipt(receiptPath, backup, installedVersion,
                        getAttributes).Id, claim.Id, StringComparison.Ordinal))
                    throw new IOException("Claimed legacy plugin backup has a different owner.");
                // Builds the snapshot in staging with the top-level ownership receipt excluded, so
                // the restored plugins never include it. The snapshot reuses the claim Id, so
                // ValidateClaimTransaction accepts it on later runs.
                var staging = backup + ".staging-" + Guid.NewGuid().ToString("N");
                try
                {
                    CopyDirectory(claim.ClaimedPath, Path.Combine(staging, "Plugins"),
                        copyFile, LegacyReceiptName);
                    File.WriteAllText(Path.Combine(staging, MarkerName),
                        JsonSerializer.Serialize(new Transaction(
                            claim.Id, "legacy", installedVersion)));
                    // The backup slot stays empty until this rename, so a crash before it restarts
                    // activation from the claimed path.
                    Directory.Move(staging, backup);
                }
                finally
                {
                    if (Directory.Exists(staging))
                        Directory.Delete(staging, true);
                }
            }
            else
            {
                ValidateClaimTransaction(ReadTransaction(backup, getAttributes), claim);
            }

            // The no-op delete keeps the renamed completed directory on disk, so the cleanup below
            // deletes it only after the claim is removed.
            RestorePluginsLocked(contentDir, installedVersion, backup, legacyBackup,
                copyFile, (_, _) => { }, moveDirectory, getAttributes);
            // A receiptless activated directory is different from an unclaimed snapshot:
            // refreshing its receipt or raising on a locked transaction must still clean
            // up the completed private directory. Success implies this was its marker.
            completed = Directory.GetDirectories(
                Path.GetDirectoryName(backup)!,
                Path.GetFileName(backup) + ".completed-" + claim.Id + "-*");
            // A snapshot still in the slot means the rename after copying failed and a completion
            // receipt was written. Retirement is retried once; if it fails again, the method
            // returns and keeps the claim.
            if (Exists(backup, true, getAttributes))
            {
                var snapshot = ReadTransaction(backup, getAttributes);
                ValidateClaimTransaction(snapshot, claim);
                // A locked new transaction cannot consume the activated directory. Keep the
                // claim so the orphaned private backup and next-update block are recoverable.
                if (!HasCompletionReceipt(backup, snapshot, getAttributes))
                    throw new IOException("Plugin snapshot is still pending restoration.");
                if (!TryRetireCompleted(backup, claim.Id, moveDirectory,
                        out var retired))
                    return;
                completed = completed.Append(retired).ToArray();
            }
            if (TryDeleteClaim(claimPath))
                CleanupLegacyClaim(claim, completed, deleteCompleted);
        }
        finally
        {
            legacyMutex.ReleaseMutex();
        }
    }
    /// <summary>
    /// The claim sits in the application root beside the backup rather than inside it, so it
    /// survives the backup directory being renamed.
    /// </summary>
    static string GetClaimPath(string backup)
        => Path.Combine(Path.GetDirectoryName(backup)!, LegacyClaimName);

    /// <summary>
    /// Decides whether the candidate file names the installed version. The retired file holds, as a
    /// JSON string, the exact raw text of the last retired candidate, or '*' when that candidate
    /// was unreadable. A '*' blocks every candidate, while a matching text blocks only that same
    /// candidate. For example, an object candidate with a valid Id and Version 2.0 returns true
    /// when 2.0 is installed, unless the retired file holds that same text. A plain JSON string
    /// such as "2.0" is also accepted, and versions are compared case-sensitively.
    /// </summary>
    static bool IsMatchingCandidate(
        string marker,
        string installedVersion,
        Func<string, FileAttributes> getAttributes)
    {
        var retired = Path.Combine(Path.GetDirectoryName(marker)!, LegacyRetiredName);
        var retiredId = Exists(retired, false, getAttributes)
            // A readable legacy string is a sticky exact marker. Accepting any exact string
            // preserves the old deployment's retirement across the schema change.
            ? JsonSerializer.Deserialize<string>(File.ReadAllText(retired))
            : null;
        // A malformed retirement is sticky: do not guess ownership from a new marker.
        if (retiredId == "*")
            return false;
        if (!Exists(marker, false, getAttributes)) return false;
        var raw = File.ReadAllText(marker);
        if (retiredId == raw) return false;
        try
        {
            using var document = JsonDocument.Parse(raw);
            var version = document.RootElement.ValueKind == JsonValueKind.Object
                // An object marker needs a valid Id; otherwise it is treated as malformed.
                ? JsonSerializer.Deserialize<LegacyCandidate>(raw) is { } candidate
                    && Guid.TryParseExact(candidate.Id, "N", out _) ? candidate.Version : null
                : document.RootElement.ValueKind == JsonValueKind.String
                    ? document.RootElement.GetString() : null;
            // Blank versions, roots that are neither objects nor strings, and parse failures all
            // fall through to the warning and return false.
            if (!string.IsNullOrWhiteSpace(version)) return version == installedVersion;
        }
        catch (JsonException) { }
        App.Logger.Info($"Предупреждение: некорректный маркер старой копии {marker}; восстановление пропущено.");
        return false;
    }

    /// <summary>
    /// Stores the candidate's raw text in the retired file before deleting it. If the delete then
    /// fails, the surviving candidate equals the retired text, and IsMatchingCandidate still skips
    /// it. A candidate that cannot be read records '*', which blocks all candidates until
    /// MarkLegacyRestoreCandidate deletes the retired file.
    /// </summary>
    static void RetireCandidate(
        string candidate,
        Func<string, FileAttributes> getAttributes)
    {
        var retired = Path.Combine(Path.GetDirectoryName(candidate)!, LegacyRetiredName);
        string raw;
        try
        {
            if (!Exists(candidate, false, getAttributes)) return;
            raw = File.ReadAllText(candidate);
        }
        catch (Exception ex)
        {
            WriteDurableJson(retired, "*", true);
            App.Logger.Info($"Предупреждение: маркер старой копии недоступен {candidate}: {ex}");
            return;
        }

        WriteDurableJson(retired, raw, true);
        try { File.Delete(candidate); }
        catch (Exception ex)
        {
            App.Logger.Info($"Предупреждение: маркер старой копии не удалось удалить {candidate}: {ex}");
        }
    }

    /// <summary>
    /// The claim Id doubles as the snapshot's transaction Id, so a mismatch in the Id, the 'legacy'
    /// source or the target means the slot holds another update's snapshot.
    /// </summary>
    static void ValidateClaimTransaction(Transaction transaction, LegacyClaim claim)
    {
        if (transaction.Id != claim.Id
            || transaction.SourceVersion != "legacy"
            || !string.Equals(transaction.TargetVersion, claim.TargetVersion,
                StringComparison.OrdinalIgnoreCase))
            throw new IOException("Plugin snapshot does not belong to the legacy claim.");
    }

    /// <summary>
    /// Logs and returns false instead of throwing, so callers skip directory cleanup and the claim
    /// still points at intact data for a later run.
    /// </summary>
    static bool TryDeleteClaim(string path)
    {
        try { File.Delete(path); return true; }
        catch (Exception ex)
        {
            App.Logger.Info($"Предупреждение: притязание старой копии не удалось удалить {path}: {ex}");
            return false;
        }
    }

    /// <summary>
    /// A failure here only logs a warning, because the snapshot has already left the backup slot
    /// under its completed name.
    /// </summary>
    static void TryDeleteCompleted(string path, Action<string, bool> deleteCompleted)
    {
        try { deleteCompleted(path, true); }
        catch (Exception ex)
        {
            App.Logger.Info(
                $"Предупреждение: восстановление плагинов завершено, но не удалось удалить {path}: {ex}");
        }
    }

    /// <summary>
    /// The random suffix lets several completed directories with one Id coexist, and the claim's
    /// search pattern finds all of them. The out path is set even when the move fails, but callers
    /// use it only on true.
    /// </summary>
    static bool TryRetireCompleted(
        string backup,
        string id,
        Action<string, string> moveDirectory,
        out string completed)
    {
        completed = backup + ".completed-" + id + "-" + Guid.NewGuid().ToString("N");
        try
        {
            moveDirectory(backup, completed);
            return true;
        }
        catch (Exception ex)
        {
            App.Logger.Info(
                $"Предупреждение: завершенную копию плагинов не удалось переименовать {backup}: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Writes a new temp file with write-through and a disk flush, then renames it onto the target,
    /// so readers see either the old file or the complete new one. CreateNew refuses an existing
    /// temp name, and with overwrite false the rename throws if the target exists. If the rename
    /// fails, finally deletes the temp file.
    /// </summary>
    static void WriteDurableJson<T>(string path, T value, bool overwrite = false)
    {
        var temp = path + ".tmp-" + Guid.NewGuid().ToString("N");
        try
        {
            using (var stream = new FileStream(temp, FileMode.CreateNew,
                FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
            {
                JsonSerializer.Serialize(stream, value);
                stream.Flush(flushToDisk: true);
            }
            File.Move(temp, path, overwrite);
        }
        finally
        {
            if (File.Exists(temp)) File.Delete(temp);
        }
    }

    /// <summary>
    /// Deletes each completed directory and then the claimed temp copy, logging each failure and
    /// moving on. Callers invoke it only after the claim file is deleted.
    /// </summary>
    static void CleanupLegacyClaim(
        LegacyClaim claim,
        string[] completed,
        Action<string, bool> deleteCompleted)
    {
        foreach (var path in completed.Append(claim.ClaimedPath))
        {
            try { deleteCompleted(path, true); }
            catch (Exception ex)
            {
                App.Logger.Info($"Предупреждение: копию плагинов не удалось удалить {path}: {ex}");
            }
        }
    }

    /// <summary>
    /// Rejects a claim whose Id is not a hyphen-free GUID, whose target is blank, or whose claimed
    /// path differs from the one derived from the current temp copy and the Id. As a result,
    /// cleanup deletes only that derived path.
    /// </summary>
    static LegacyClaim ReadClaim(string path, string legacyBackup)
    {
        LegacyClaim? claim;
        try { claim = JsonSerializer.Deserialize<LegacyClaim>(File.ReadAllText(path)); }
        catch (JsonException ex) { throw new IOException("Invalid legacy claim.", ex); }
        if (claim is null || !Guid.TryParseExact(claim.Id, "N", out _)
            || string.IsNullOrWhiteSpace(claim.TargetVersion)
            || claim.ClaimedPath != legacyBackup + ".claimed-" + claim.Id)
            throw new IOException("Invalid legacy claim.");
        return claim;
    }

    /// <summary>
    /// A missing receipt throws rather than returning null. The recorded backup path must match
    /// this installation's backup path exactly, and the target must match the installed version,
    /// ignoring case.
    /// </summary>
    static LegacyReceipt ReadReceipt(
        string path,
        string backup,
        string installedVersion,
        Func<string, FileAttributes> getAttributes)
    {
        if (!Exists(path, false, getAttributes))
            throw new IOException("Legacy backup has no ownership receipt.");
        LegacyReceipt? receipt;
        try { receipt = JsonSerializer.Deserialize<LegacyReceipt>(File.ReadAllText(path)); }
        catch (JsonException ex) { throw new IOException("Invalid legacy ownership receipt.", ex); }
        if (receipt is null || !Guid.TryParseExact(receipt.Id, "N", out _)
            || receipt.BackupPath != backup
            || !string.Equals(receipt.TargetVersion, installedVersion, StringComparison.OrdinalIgnoreCase))
            throw new IOException("Invalid legacy ownership receipt.");
        return receipt;
    }

    /// <summary>
    /// A missing receipt means the snapshot is not yet restored. A receipt that exists but is
    /// unreadable or mismatched throws instead of counting as missing.
    /// </summary>
    static bool HasCompletionReceipt(
        string backup,
        Transaction transaction,
        Func<string, FileAttributes> getAttributes)
    {
        var receipt = Path.Combine(backup, CompletionName);
        if (!Exists(receipt, false, getAttributes)) return false;
        CompletionReceipt? value;
        try { value = JsonSerializer.Deserialize<CompletionReceipt>(File.ReadAllText(receipt)); }
        catch (JsonException ex) { throw new IOException("Invalid plugin completion receipt.", ex); }
        if (value is null || value.Id != transaction.Id
            || !string.Equals(value.TargetVersion, transaction.TargetVersion,
                StringComparison.OrdinalIgnoreCase))
            throw new IOException("Invalid plugin completion receipt.");
        return true;
    }

    // The claim keeps unrelated updates out; the marker transaction keeps multiple
    // completed-but-unstarted snapshots with the same target isolated from each other.
    static void RestorePluginsLocked(
        string contentDir,
        string installedVersion,
        string backup,
        string legacyBackup,
        Action<string, string, bool> copyFile,
        Action<string, bool> deleteCompleted,
        Action<string, string> moveDirectory,
        Func<string, FileAttributes> getAttributes)
    {
        // Leaves a missing snapshot, or one that targets another version, untouched. For example,
        // a 1.0→2.0 snapshot does nothing while 1.0 is still installed.
        if (!Exists(backup, true, getAttributes)) return;
        var transaction = ReadTransaction(backup, getAttributes);
        if (!string.Equals(installedVersion, transaction.TargetVersion, StringComparison.OrdinalIgnoreCase)) return;

        // A receipt means an earlier run already copied the plugins, so only retirement and
        // deletion are retried and nothing is copied again.
        if (HasCompletionReceipt(backup, transaction, getAttributes))
        {
            RetireCandidate(
                Path.Combine(Path.GetDirectoryName(backup)!, LegacyCandidateName),
                getAttributes);
            // A completed snapshot is only retired; a locked one stays in place for a later run.
            if (TryRetireCompleted(backup, transaction.Id, moveDirectory, out var completed))
                TryDeleteCompleted(completed, deleteCompleted);
            return;
        }

        var backupPlugins = Path.Combine(backup, "Plugins");
        if (!Exists(backupPlugins, true, getAttributes))
            throw new IOException("Plugin backup is incomplete.");
        // Copies files over the current Plugins folder with overwrite and keeps files that exist
        // only in the content folder. After a crash, the next start repeats the same overwrite.
        CopyDirectory(backupPlugins, Path.Combine(contentDir, "Plugins"),
            copyFile, null);
        RetireCandidate(
            Path.Combine(Path.GetDirectoryName(backup)!, LegacyCandidateName),
            getAttributes);
        // Claim the snapshot before the next update can overwrite it; if it is locked,
        // a completion receipt marks it as restored.
        var retired = backup + ".completed-" + transaction.Id + "-" + Guid.NewGuid().ToString("N");
        try { moveDirectory(backup, retired); }
        catch (Exception ex)
        {
            // Plugin handles may still be open. Persist the receipt while the locked
            // directory remains in place.
            WriteDurableJson(Path.Combine(backup, CompletionName),
                new CompletionReceipt(transaction.Id, transaction.TargetVersion));
            App.Logger.Info(
                $"Предупреждение: копию плагинов не удалось переименовать {backup}: {ex}");
            return;
        }
        TryDeleteCompleted(retired, deleteCompleted);
    }

    /// <summary>
    /// Every reader validates the marker the same way: a missing marker, invalid JSON, a blank
    /// field, or equal source and target versions all throw IOException.
    /// </summary>
    static Transaction ReadTransaction(
        string backup,
        Func<string, FileAttributes>? getAttributes = null)
    {
        var marker = Path.Combine(backup, MarkerName);
        var attributes = getAttributes ?? File.GetAttributes;
        if (!Exists(marker, false, attributes))
            throw new IOException("Plugin backup has no transaction marker.");
        Transaction? transaction;
        try
        {
            transaction = JsonSerializer.Deserialize<Transaction>(File.ReadAllText(marker));
        }
        catch (JsonException ex)
        {
            throw new IOException("Plugin backup has an invalid transaction marker.", ex);
        }

        if (transaction is null
            || string.IsNullOrWhiteSpace(transaction.Id)
            || string.IsNullOrWhiteSpace(transaction.SourceVersion)
            || string.IsNullOrWhiteSpace(transaction.TargetVersion)
            || string.Equals(transaction.SourceVersion, transaction.TargetVersion, StringComparison.OrdinalIgnoreCase))
            throw new IOException("Plugin backup has an invalid transaction marker.");
        return transaction;
    }

    /// <summary>
    /// Returns false only when the path or one of its parents is missing. A path of the wrong kind
    /// throws, and other probe failures, such as access denied, propagate. For example, asking for
    /// a file where a directory exists throws 'Unexpected path type'.
    /// </summary>
    static bool Exists(string path, bool directory, Func<string, FileAttributes> getAttributes)
    {
        FileAttributes attributes;
        try
        {
            attributes = getAttributes(path);
        }
        catch (FileNotFoundException)
        {
            return false;
        }
        catch (DirectoryNotFoundException)
        {
            return false;
        }
        if (((attributes & FileAttributes.Directory) != 0) != directory)
            throw new IOException($"Unexpected path type: {path}");
        return true;
    }

    /// <summary>
    /// Creates the destination and every subdirectory first, so empty folders are kept, then copies
    /// each file with overwrite. The excluded name applies only to files directly in the source
    /// root, so a file with the same name in a subfolder is still copied, and a null exclusion
    /// skips nothing.
    /// </summary>
    static void CopyDirectory(
        string source,
        string destination,
        Action<string, string, bool>? copyFile = null,
        string? excludedFileName = null)
    {
        copyFile ??= File.Copy;
        Directory.CreateDirectory(destination);
        foreach (var directory in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(destination, Path.GetRelativePath(source, directory)));
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            if (Path.GetDirectoryName(file) == source && Path.GetFileName(file) == excludedFileName)
                continue;
            var target = Path.Combine(destination, Path.GetRelativePath(source, file));
            copyFile(file, target, true);
        }
    }
}
