/*
 * Detects an older Entity Framework migration history and rewrites it so the database matches a
 * single unified baseline. GetMigrationHistoryIds reads the applied migration ids, and
 * NeedsUnifiedMigration decides from them whether the old initial id is present.
 * DoUnifyMigrationHistory then replaces the whole history table inside one transaction. The three
 * steps feed one another in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections.Concurrent;
using Newtonsoft.Json;

using VisuPress;
using VisuPress.Serializing;
using VisuPress.Logging;


using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.Extensions.Primitives;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;

namespace SolleVo.Sources
{
    public static class MigrationHelper
    {
        /// <summary>
        /// Finding this id in the history table is the only thing that triggers unification.
        /// </summary>
        public static string OldInitialMigrationId = "20210507101122_InitialCreate";
        public static string NewInitialUnifiedMigrationId = "20210507101122_InitialUnifiedMigration";
        /// <summary>
        /// Returns the ids sorted ascending, or null when the query fails, for instance when the
        /// __EFMigrationsHistory table does not exist yet. NeedsUnifiedMigration treats null like
        /// an empty history.
        /// </summary>
        public static List<string> GetMigrationHistoryIds(ref DorroRixDBContext databaseContext)
        {
            try
            {
                var appliedMigrations = databaseContext.Database.SqlQueryRaw<string>("SELECT MigrationId FROM __EFMigrationsHistory ORDER BY MigrationId ASC")
               .ToList();

                return appliedMigrations;
            }
            catch (Exception exc)
            {
                Logger.LogException($@"GetMigrationHistoryIds(): failed unexpected!", exc);
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the history contains OldInitialMigrationId. A null or empty list
        /// means a fresh database and returns false, as does any other history.
        /// </summary>
        public static bool NeedsUnifiedMigration(List<string> appliedMigrations)
        {
            try
            {
                if (appliedMigrations == null || appliedMigrations.Count == 0)
                {
                    Console.WriteLine($@"New created database found.");
                    Logger.LogInfo($@"NeedsUnifiedMigration(): New created database found.");
                    return false;
                }
                else
                {
                    if (appliedMigrations != null && appliedMigrations.Contains(OldInitialMigrationId))
                    {
                        Console.WriteLine($@"Database with not unified migration history found. Migration history need's to be unified!");
                        Logger.LogInfo($@"NeedsUnifiedMigration(): Database with not unified migration history found. Migration history need's to be unified!");
                        return true;
                    }
                    else
                    {
                        Console.WriteLine($@"Database with unified migration history found.");
                        Logger.LogInfo($@"NeedsUnifiedMigration(): Database with unified migration history found.");
                        return false;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.LogException($@"NeedsUnifiedMigration(): failed unexpected!", exc);
            }

            return false;
        }

        /// <summary>
        /// Deletes every history row and inserts the unified baseline id, plus a second id when
        /// dbFile equals VisuPressHuman.db. Entity Framework skips migrations that are listed as
        /// applied, so these rows decide which migrations run next. If any statement throws, the
        /// transaction is disposed without a commit and rolled back, and the method returns false.
        /// </summary>
        public static bool DoUnifyMigrationHistory(ref DorroRixDBContext databaseContext, string dbFile)
        {
            try
            {
                using (var transaction = databaseContext.Database.BeginTransaction())
                {
                    // Remove every migration entry at Database
                    databaseContext.Database.ExecuteSqlRaw("DELETE FROM __EFMigrationsHistory");

                    // Add all inevitable migration references again
                    databaseContext.Database.ExecuteSqlRaw("INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ({0}, {1})", "20250901000000_InitialUnifiedMigration", "9.0.1");

                    if (dbFile == "VisuPressHuman.db")
                    {
                        databaseContext.Database.ExecuteSqlRaw("INSERT INTO __EFMigrationsHistory (MigrationId, ProductVersion) VALUES ({0}, {1})", "20250901090000_AddStateANDInsuredClassificationStringToModel", "9.0.1");
                    }

                    // Nothing is persisted until this commit, so a failure after the delete leaves
                    // the old history intact.
                    transaction.Commit();

                    Console.WriteLine($@"Database migration history was unified successfully.");
                    Logger.LogInfo($@"DoUnifyMigrationHistory(): Database migration history was unified successfully.");
                }

                return true;
            }
            catch (Exception exc)
            {
                Logger.LogException($@"DoUnifyMigrationHistory(): failed unexpected!", exc);
            }

            Console.WriteLine($@"Database migration history unification failed.");
            Logger.LogInfo($@"DoUnifyMigrationHistory(): Database migration history unification failed.");
            return false;
        }
    }
}
