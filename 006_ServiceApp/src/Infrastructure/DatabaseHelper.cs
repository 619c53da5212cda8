/*
 * Locates the local LiteDB file and reads the application configuration from it, falling back to a
 * default AppConfig when the database has no config document or cannot be read.
 */
using System.IO;
using LiteDB;
using ServiceApp.Models;

namespace ServiceApp.Infrastructure;

public static class DatabaseHelper
{
    public static string GetDbPath()
    {
        // Builds a fixed folder path under the user's roaming ApplicationData.
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio",
            "Entity");
        Directory.CreateDirectory(dir); // если вдруг нет
        return Path.Combine(dir, "entity.db");
    }

    /// <summary>
    /// Локальные настройки приложения.
    /// </summary>
    public static AppConfig GetAppConfig()
    {
        try
        {
            var dbPath = DatabaseHelper.GetDbPath();


            // Shared connection mode lets other processes open the same database file.
            using var database =
                new LiteDatabase($"Filename={dbPath};Connection=shared");
            return DatabaseHelper.GetAppConfig(database);
        }
        catch (Exception exception)
        {
            App.Logger.Info(message: "Ошибка при получении AppConfig: " + exception.Message +
                                     ". Будут использованы значения по умолчанию.");
            return new AppConfig();
        }
    }

    internal static AppConfig GetAppConfig(LiteDatabase database)
    {
        var collection = database.GetCollection<AppConfig>(name: "serviceapp_config");
        var raw = collection.FindAll().FirstOrDefault();
        if (raw == null)
        {
            return new AppConfig();
        }

        // Only the first stored document is used; it passes through UpdateIntervalMigration
        // together with the untyped collection before being returned.
        return UpdateIntervalMigration.Apply(database.GetCollection("serviceapp_config"), raw);
    }
}
