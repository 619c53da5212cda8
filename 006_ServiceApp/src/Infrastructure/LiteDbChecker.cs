/*
 * Tests whether a LiteDB file exists and can be opened, returning a boolean instead of throwing
 * and logging the reason for any failure.
 */
using System;
using System.IO;
using Service.Sdk.Interface;
using Service.Sdk.Models;
using LiteDB;

namespace ServiceApp.Infrastructure
{
    public static class LiteDbChecker
    {
        public static bool CheckDatabaseAvailable(string dbPath, ILoggerService logger)
        {
            try
            {
                // A missing file returns false with no log entry.
                if (!System.IO.File.Exists(dbPath))
                    return false;

                using (var db = new LiteDatabase($"Filename={dbPath};Connection=Shared"))
                {
                    // Listing collection names makes LiteDB read the file, so an unreadable
                    // database fails here rather than later.
                    db.GetCollectionNames();
                }

                logger.Info(message: "Проверка базы данных прошла успешно: " + dbPath);
                return true;
            }
            catch (IOException ex)
            {
                // The catches run from specific to general, so these typed cases get their own
                // messages before the final handler takes everything else.
                logger.Error(message: "База данных недоступна (занята другим процессом): " + dbPath, exception: ex);
                return false;
            }
            catch (LiteException ex)
            {
                logger.Error(message: "Ошибка при работе с базой данных LiteDB: " + dbPath, exception: ex);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.Error(message: "Нет прав доступа к файлу базы данных: " + dbPath, exception: ex);
                return false;
            }
            catch (Exception ex)
            {
                logger.Error(message: "Не удалось проверить доступность базы данных: " + dbPath, exception: ex);
                return false;
            }
        }
    }
}
