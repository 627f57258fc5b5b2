#nullable disable

using Microsoft.AspNetCore.Hosting;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using VisuPress;
using VisuPress.Logging;
using SolleVo.Sources;

namespace SolleVo
{
    public class Program
    {
        /// <summary>
        /// Cancelation token to identify system shut down. 
        /// </summary>
        public static CancellationTokenSource ShutDown_CancelationToken = new CancellationTokenSource();

        /// <summary>
        /// The main method...
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static async Task Main(string[] args)
        {
            // Any exception during startup lands in the outer catch, which only logs it, so Main
            // then returns and the host never runs.
            try
            {
                // Create a General settings object...
                GeneralSettings generalSettings = new GeneralSettings();
                // Get Logger
                Logger.GetInstance().OutputPath = generalSettings.GetVisuPressDocumentFolder();
                Logger.GetInstance().DefaultOutputFilename = "DorroRixHuman_WebAPIServer.vplog";
                // Get logging level...
                Logger.GetInstance().UseLogLevel = generalSettings.DefinedLogLevel;

                // Save the settings
                generalSettings.SaveGeneralSettings();

                // Check if it is a fitst time start
                generalSettings.CheckFirstTimeStart();

                // Link the settings to DorroRix console tool settings
                SolleVo.Properties.Settings.Default.GeneralSettings = generalSettings;

                // Initialize database handler using the settings of this DorroRix console tool...
                DataHandler DataHandlerInstance = DataHandler.GetInstance(SolleVo.Properties.Settings.Default);

                // Get the application context base directory path...
                string locDatabaseDefFilepath = AppContext.BaseDirectory;
                string dbFilePath = DataHandlerInstance.GeneralSettings.GetVisuPressDatabaseFolder();
                string dbFile = DataHandlerInstance.GeneralSettings.GetVisuPressDatabaseFilename();
                // Create the complete database file path...
                string dbFilePath_child = Path.Combine(dbFilePath, dbFile);
                // Expand for the configuration file path...
                string locDatabaseLocFilepath = Path.Combine(locDatabaseDefFilepath, SolleVo.Properties.Settings.Default.DatabaseLocationFileName);

                // Check if the database location is defined in the location file and override the default database file path if so...
                string? dbFilePath_fromLocCfg = await GetDatabaseLocationFromDatabaseLocationFile(Path.Combine(locDatabaseDefFilepath, SolleVo.Properties.Settings.Default.DatabaseLocationFileName));
                // A missing, unreadable or blank location file yields null or "", and then the
                // default folder and file name from the settings stay in use.
                if (dbFilePath_fromLocCfg != null && dbFilePath_fromLocCfg != "")
                {
                    dbFilePath_child = dbFilePath_fromLocCfg;
                    // dbFile is passed on to the migration history unification, so it must follow
                    // the overriding path and not the default name.
                    dbFile = Path.GetFileName(dbFilePath_fromLocCfg);
                }
                else
                {
                    await Logger.LogErrorAsync($"Could not read database location from database location file ({locDatabaseLocFilepath})! Using default path ({dbFilePath_child}).");
                }

                // Check if the file path and all related directories are already existing...
                dbFilePath = Path.GetDirectoryName(dbFilePath_child);
                // Path.GetDirectoryName returns null for a bare root path, so the location file
                // must hold a full file path with a directory part.
                if (!Directory.Exists(dbFilePath))
                {
                    // Create the directory...
                    Console.WriteLine("Create database folder...");
                    Directory.CreateDirectory(dbFilePath);
                }

                // Store the final path information
                SolleVo.Properties.Settings.Default.CurrentUsedDatabaseFilePath = dbFilePath_child;
                // The context reads CurrentUsedDatabaseFilePath in OnConfiguring, so this must be
                // saved before any DorroRixDBContext is created or used.
                SolleVo.Properties.Settings.Default.Save();

                #region http and https config file check
                // Get config file paths...
                string httpCfgFilepath = Path.Combine(locDatabaseDefFilepath, SolleVo.Properties.Settings.Default.HttpConfigFileName);
                string httpsCfgFilepath = Path.Combine(locDatabaseDefFilepath, SolleVo.Properties.Settings.Default.HttpsConfigFileName);
                #endregion

                using (DorroRixDBContext dbContext = new DorroRixDBContext())
                {
                    IHost? host;

                    // Listening addresses are worked out only when no command line arguments are
                    // given; any given arguments go to the host builder unchanged.
                    bool argsAreUrls = args == null || args.Length == 0;
                    if (argsAreUrls)
                    {
                        Dictionary<string, string> dictDnsAddresses = NetworkHelper.GetDnsEntriesForAllIPAddresses(false);
                        Dictionary<string, string> dictFilteredDnsAddresses = NetworkHelper.FilterRelevantDnsEntries(dictDnsAddresses);
                        string? urlHttpArgs = await GetHostUrlConfigFromConfigFile(httpCfgFilepath, "http://localhost:" + SolleVo.Properties.Settings.Default.HttpPort);
                        // urlHttpArgs is null only for a null path, which cannot happen here
                        // because Path.Combine never returns null.
                        string[] arrayHttpUrls = urlHttpArgs.Split(";");
                        List<string> lstDnsAddresses = new List<string>();

                        if (arrayHttpUrls != null)
                        {
                            foreach (string httpurl in arrayHttpUrls)
                            {
                                // Empty entries come from a trailing or doubled ';' and are
                                // skipped.
                                if (httpurl != null && httpurl != "" && httpurl != ";")
                                {
                                    try
                                    {
                                        if ((httpurl.Substring("http://".Length, 1) == "*") && (httpurl.Length > ("http://".Length + 1) && httpurl.Substring("http://".Length + 1, 1) == ":"))
                                        {
                                            // Go with the system hostname (all the individual ips incl. ipv6 aou leading to same server instance...)
                                            foreach (KeyValuePair<string, string> DnsAddress in dictFilteredDnsAddresses)
                                            {
                                                lstDnsAddresses.Add(httpurl.Replace("*", DnsAddress.Value));
                                            }
                                            continue;
                                        }

                                        try
                                        {
                                            // An unparsable URL throws here and is skipped after
                                            // logging.
                                            Uri tmpUrl = new Uri(httpurl);
                                            string httpHost = tmpUrl.Host;
                                            int httpPort = tmpUrl.Port;

                                            // When no DNS entries were found, a non-wildcard URL
                                            // is dropped entirely, localhost included.
                                            if (dictFilteredDnsAddresses != null && dictFilteredDnsAddresses.Count > 0 && httpHost != null)
                                            {
                                                // Just to check if DNS and hostname availability in config file matches
                                                if (httpHost != "localhost")
                                                {
                                                    // A host that is not among the filtered DNS values
                                                    // is replaced by every known value. This yields one
                                                    // URL per entry instead of the configured host.
                                                    if (!dictFilteredDnsAddresses.Values.Contains(httpHost, StringComparer.OrdinalIgnoreCase))
                                                    {
                                                        foreach (KeyValuePair<string, string> DnsAndAddress in dictFilteredDnsAddresses)
                                                        {
                                                            Logger.LogError($"Configured http hostname: {httpHost} does not match any of the found systems hostnames {DnsAndAddress.Value}! Fallback using system hostname for listening!");
                                                            lstDnsAddresses.Add(httpurl.Replace(httpHost, DnsAndAddress.Value, StringComparison.OrdinalIgnoreCase));
                                                        }
                                                        // No matching hostname found => go on with next config file entry...
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        // Do not modify url, because well configured...
                                                        lstDnsAddresses.Add(httpurl);
                                                    }
                                                }
                                                else
                                                {
                                                    // Do not modify url, because well configured...
                                                    lstDnsAddresses.Add(httpurl);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.LogException("Unexpected error while parsing configured https address (hostname and port)!", ex);
                                            continue;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException("Unexpected error while parsing configured http address (hostname and port)!", ex);
                                    }
                                }
                            }
                        }

                        // Check for configured hostName in config file for https url...
                        string? urlHttpsArgs = await GetHostUrlConfigFromConfigFile(httpsCfgFilepath, "https://localhost:" + SolleVo.Properties.Settings.Default.HttpsPort);
                        // Same handling as the http entries above, applied to the https config
                        // file and port.
                        string[] arrayHttpsUrls = urlHttpsArgs.Split(";");
                        if (arrayHttpsUrls != null)
                        {
                            foreach (string httpsurl in arrayHttpsUrls)
                            {
                                if (httpsurl != null && httpsurl != "" && httpsurl != ";")
                                {
                                    try
                                    {
                                        if ((httpsurl.Substring("https://".Length, 1) == "*") && (httpsurl.Length > ("https://".Length + 1) && httpsurl.Substring("https://".Length + 1, 1) == ":"))
                                        {
                                            // Go with the system hostname (all the individual ips incl. ipv6 aou leading to same server instance...)
                                            foreach (KeyValuePair<string, string> DnsAddress in dictFilteredDnsAddresses)
                                            {
                                                lstDnsAddresses.Add(httpsurl.Replace("*", DnsAddress.Value));
                                            }
                                            continue;
                                        }

                                        try
                                        {
                                            Uri tmpUrl = new Uri(httpsurl);
                                            string httpsHost = tmpUrl.Host;
                                            int httpsPort = tmpUrl.Port;

                                            if (dictFilteredDnsAddresses != null && dictFilteredDnsAddresses.Count > 0 && httpsHost != null)
                                            {
                                                // Just to check if DNS and hostname availability in config file matches
                                                if (httpsHost != "localhost")
                                                {
                                                    if (!dictFilteredDnsAddresses.Values.Contains(httpsHost, StringComparer.OrdinalIgnoreCase))
                                                    {
                                                        foreach (KeyValuePair<string, string> DnsAndAddress in dictFilteredDnsAddresses)
                                                        {
                                                            Logger.LogError($"Configured https hostname: {httpsHost} does not match the system hostname {DnsAndAddress.Value}! Fallback using system hostname for listening and certification!");
                                                            lstDnsAddresses.Add(httpsurl.Replace(httpsHost, DnsAndAddress.Value, StringComparison.OrdinalIgnoreCase));
                                                        }
                                                        // No matching hostname found => go on with next config file entry...
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        // Do not modify url, because well configured...
                                                        lstDnsAddresses.Add(httpsurl);
                                                    }
                                                }
                                                else
                                                {
                                                    // Do not modify url, because well configured...
                                                    lstDnsAddresses.Add(httpsurl);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.LogException("Unexpected error while parsing configured https address (hostname and port)!", ex);
                                            continue;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException("Unexpected error while parsing configured https address (hostname and port)!", ex);
                                    }
                                }
                            }
                        }

                        // The collected URLs replace args and are bound through UseUrls. An empty
                        // list leaves the ASP.NET Core default binding in effect.
                        args = lstDnsAddresses.ToArray();
                    }

                    // Build host from builder including potential args for host binding; only
                    // the worked-out URLs are bound through UseUrls.
                    host = CreateHostBuilder(args, argsAreUrls).Build();

                    // Check if the database needs an update in the migrations history and update it if needed...
                    using (var scope = host.Services.CreateScope())
                    {
                        // The migration history must be unified before Migrate, otherwise Migrate
                        // would evaluate the old history entries.
                        var dbContexService = scope.ServiceProvider.GetRequiredService<DorroRixDBContext>();
                        List<string> migrationHistoryIds = MigrationHelper.GetMigrationHistoryIds(ref dbContexService);
                        bool needsUnifiedMigration = MigrationHelper.NeedsUnifiedMigration(migrationHistoryIds);
                        if (needsUnifiedMigration)
                        {
                            MigrationHelper.DoUnifyMigrationHistory(ref dbContexService, dbFile);
                        }

                        dbContexService.Database.Migrate();
                    }

                    // Create the database
                    dbContext.Database.EnsureCreated();

                    // Now, the database will be optimized...
                    // First, check the auto vacuum status, which defines if the database will be ABLE TO BE optimized...
                    long autoVacuumSettingsStatus = -1;
                    // The connection belongs to the context, so it is closed again afterwards to
                    // let the later ExecuteSqlRaw calls open it themselves.
                    using (DbConnection conn = dbContext.Database.GetDbConnection())
                    {
                        await conn.OpenAsync();
                        using (var command = conn.CreateCommand())
                        {
                            command.CommandText = "PRAGMA auto_vacuum;";
                            // SQLite reports auto_vacuum as 0 (none), 1 (full) or 2 (incremental),
                            // returned as a long.
                            autoVacuumSettingsStatus = (long)(command.ExecuteScalar());
                        }
                        await conn.CloseAsync();
                    }

                    bool manuallyVacuumed = false;
                    // A change of auto_vacuum only takes effect on an existing database after a
                    // VACUUM, so both run together.
                    if (autoVacuumSettingsStatus != SolleVo.Properties.Settings.Default.Auto_Vacuum)
                    {
                        // Configure auto vacuum...
                        dbContext.Database.ExecuteSqlRaw($"PRAGMA auto_vacuum = {SolleVo.Properties.Settings.Default.Auto_Vacuum}; VACUUM;");
                        manuallyVacuumed = true;
                    }

                    // If database ist configured for auto vacuum, but the system does not do it...
                    if (autoVacuumSettingsStatus == 0 || autoVacuumSettingsStatus == 2)
                    {
                        if (!manuallyVacuumed && SolleVo.Properties.Settings.Default.AutoCleanUpOnStartUp)
                        {
                            // Unable to auto vacuum by system environment, so force it...
                            dbContext.Database.ExecuteSqlRaw("VACUUM;");
                        }
                    }

                    // Start host with or without prepared args
                    await host.RunAsync(Program.ShutDown_CancelationToken.Token);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("Starting WebserverAPI failed: " + e.InnerException + " - ", e);
            }
        }

        /// <summary>
        /// Access rights of the shared memory file needed, if the system used "Local\\" in mutex name (shard memory name). 
        /// NOT needed, if the system used "Global\\" in mutex name (shard memory name).
        /// Seems to be that way, where one service runs in app context where another app context tries to access the mutex or shared memory...
        /// Or not sharing of mutex or shared memory...
        /// </summary>
        private static async Task ManageDatabaseAccessRights()
        {
            try
            {
                // Check first if database file exists
                if (!File.Exists(SolleVo.Properties.Settings.Default.CurrentUsedDatabaseFilePath))
                {
                    return;
                }

                // Check ob Windows OS, hier (nvm. Linux: https://www.systutorials.com/10935/adding-setting-directory-please-use-sqlite3_win32_set_directory-to-fix-this-error/))
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
                    FileSecurity securityDbFile = new FileSecurity(SolleVo.Properties.Settings.Default.CurrentUsedDatabaseFilePath,
                                                                    AccessControlSections.Access | AccessControlSections.Owner
                                                                    | AccessControlSections.Group);
                    AuthorizationRuleCollection acl = securityDbFile.GetAccessRules(true, true, typeof(NTAccount));
                    bool databaseFileAccesFound = false;
                    foreach (FileSystemAccessRule accessRule in acl)
                    {
                        // Only the first rule for the current user is checked. If that rule is not
                        // exactly FullControl, for example Read with Write, the loop stops and a
                        // FullControl rule is added below.
                        if (currentUser.Name != null && accessRule.IdentityReference.Value == currentUser.Name)
                        {
                            if (accessRule.FileSystemRights == FileSystemRights.FullControl)
                            {
                                databaseFileAccesFound = true;
                                Console.WriteLine("Current user has full access rights for database.");
                                await Logger.LogInfoAsync("ManageDatabaseAccessRights(): Current user has full access rights to database.");
                                break;
                            }
                            else
                            {
                                Console.WriteLine("Current user has NOT full access rights for database! Try to add ...");
                                await Logger.LogErrorAsync("ManageDatabaseAccessRights(): Current user has NOT full access rights for database! Try to add ...");
                                break;
                            }
                        }
                    }

                    if (!databaseFileAccesFound)
                    {
                        bool modResult = false;
                        FileSystemAccessRule accessRuleNew = new FileSystemAccessRule(currentUser.Name, FileSystemRights.FullControl, AccessControlType.Allow);
                        // ModifyAccessRule only changes the in-memory security object;
                        // SetAccessControl below writes it to the file.
                        securityDbFile.ModifyAccessRule(AccessControlModification.Add, accessRuleNew, out modResult);

                        if (modResult)
                        {
                            try
                            {
                                // Apply new access rule...
                                new FileInfo(SolleVo.Properties.Settings.Default.CurrentUsedDatabaseFilePath).SetAccessControl(securityDbFile);
                                Console.WriteLine("Full access rights for database added successful for current user.");
                                await Logger.LogErrorAsync("ManageDatabaseAccessRights(): Full access rights for database added successful for current user.");
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                Console.WriteLine("This process needs to be started with admin rights once to adding full access rights for database for current user.");
                                await Logger.LogExceptionAsync("This process needs to be started with admin rights once to adding full access rights for database for current user.", ex);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Adding full access rights for database for current user failed!");
                            await Logger.LogErrorAsync("ManageDatabaseAccessRights(): Adding full access rights for database for current user failed!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("ManageDatabaseAccessRights() failed unexepted!", ex);
            }
        }

        /// <summary>
        /// Reads configured database location from database location file...
        /// </summary>
        /// <param name="databaseLocationConfigFilePath"></param>
        /// <returns></returns>
        private static async Task<string?> GetDatabaseLocationFromDatabaseLocationFile(string? databaseLocationConfigFilePath)
        {
            if (databaseLocationConfigFilePath == null)
            {
                return null;
            }

            string? dbFilePath_fromLocCfg = null;
            try
            {
                // An empty configured file name would make the combined path the base directory
                // itself, so reading is skipped.
                if (SolleVo.Properties.Settings.Default.DatabaseLocationFileName != ""
                        && File.Exists(databaseLocationConfigFilePath))
                {
                    dbFilePath_fromLocCfg = await File.ReadAllTextAsync(databaseLocationConfigFilePath);
                    dbFilePath_fromLocCfg = dbFilePath_fromLocCfg.Trim();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"GetdataBaseLocationFromDatabaseLocationFile({databaseLocationConfigFilePath}) failed!", ex);
            }

            return dbFilePath_fromLocCfg;
        }

        /// <summary>
        /// Reads configured hostname and listener port from config file...
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <param name="defaultUrl"></param>
        /// <returns></returns>
        private static async Task<string?> GetHostUrlConfigFromConfigFile(string? configFilePath, string? defaultUrl)
        {
            // Returns the default URL when the file is missing or reading fails, and otherwise the
            // trimmed file content. Only a null path returns null.
            if (configFilePath == null)
            {
                return null;
            }

            string? resultAddress = defaultUrl;
            try
            {
                if (File.Exists(configFilePath))
                {
                    resultAddress = await File.ReadAllTextAsync(configFilePath);
                    resultAddress = resultAddress.Trim();
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"GetHttpConfigFromConfigFile({configFilePath}) failed!", ex);
            }

            return resultAddress;
        }

        /// <summary>
        /// Create a builder for the host containing following parameters...
        /// </summary>
        /// <param name="args"></param>
        /// <param name="argsAreUrls">True when args are the listening URLs, bound through UseUrls;
        /// false when they are the command line's own arguments.</param>
        /// <returns></returns>
        public static IHostBuilder CreateHostBuilder(string[] args, bool argsAreUrls = true) =>
            Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    if (argsAreUrls)
                        webBuilder.UseUrls(args);
                    webBuilder.UseStartup<Startup>();
                })
                .ConfigureAppConfiguration((hostContext, builder) =>
                {
                    // User secrets are loaded only in the Development environment.
                    if (hostContext.HostingEnvironment.IsDevelopment())
                    {
                        builder.AddUserSecrets<Program>();
                    }
                });
    }
}
