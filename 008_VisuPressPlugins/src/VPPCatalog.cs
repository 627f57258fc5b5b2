/*
 * MEF catalog that loads plugin assemblies only after a signature check. The constructor scans the
 * DLL files one level below the plugin directory and skips files that are not managed assemblies.
 * It tries each supplied RSA public key until one verifies the file. Each verified assembly is
 * wrapped in an AssemblyCatalog inside a private AggregateCatalog. Parts and GetExports forward to
 * that aggregate, so composition sees only verified assemblies. With a null or empty key list
 * nothing is added, and the catalog stays empty.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using VisuPress.Logging;

namespace VisuPressPlugins
{
    public class VPPCatalog : ComposablePartCatalog
    {
        public VPPCatalog(string pluginPath, List<RSAParameters> lstPubKeys)
        {
            this._aggregateCatalog = new AggregateCatalog();

            // Perform the query against all of the sub-directories of "Plugins"
            foreach (string subDir in Directory.GetDirectories(pluginPath))
            {
                // Only files directly inside each subdirectory are checked, not files in
                // pluginPath itself or deeper levels. Directory exceptions, such as a missing
                // pluginPath, reach the caller.
                foreach (var file in Directory.GetFiles(subDir))
                {
                    // This EndsWith is case-sensitive, so a file ending in .DLL is skipped.
                    if (file.EndsWith(".dll"))
                    {
                        AssemblyName assemblyName = null;

                        try
                        {
                            // GetAssemblyName reads assembly metadata without loading the
                            // assembly, so native DLLs are rejected through
                            // BadImageFormatException before any signature work.
                            assemblyName = AssemblyName.GetAssemblyName(file);
                        }
                        catch (ArgumentException)
                        {
                            // not a valid assembly name file!
                            continue;
                        }
                        catch (BadImageFormatException)
                        {
                            // not a valid assembly name file!
                            continue;
                        }

                        if (assemblyName != null)
                        {

                            if(lstPubKeys != null && lstPubKeys.Count > 0)
                            {
                                bool fileVerified = false;
                                foreach (RSAParameters item in lstPubKeys)
                                {
                                    try
                                    {
                                        // A key counts only when the call returns true and also
                                        // sets fileVerified; otherwise the next key is tried. A
                                        // key whose check throws is logged, and the loop moves on.
                                        var result = VPFileSignature.VerifySignedFile(file, item, out fileVerified);

                                        if (result)
                                        {
                                            if (fileVerified)
                                            {
                                                break;
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException("VPPCatalog(...): Exception caught while verify signed plugin! (" + file + ")", ex);
                                    }
                                }

                                try
                                {
                                    if (fileVerified)
                                    {
                                        // Enumerating Parts reflects the assembly's types, so a
                                        // ReflectionTypeLoadException surfaces here before the
                                        // catalog is added, and a failing assembly never joins the
                                        // aggregate.
                                        var tmpCatalog = new AssemblyCatalog(file);
                                        var parts = tmpCatalog.Parts.ToArray();

                                        this._aggregateCatalog.Catalogs.Add(tmpCatalog);
                                    }
                                }
                                catch (ReflectionTypeLoadException rtex)
                                {
                                    Logger.LogException("VPPCatalog(...): ReflectionTypeLoad caught while add signed plugin to catalog! (" + file + ")", rtex);
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogException("VPPCatalog(...): Exception caught while add signed plugin to catalog! (" + file + ")", ex);
                                }
                            }
                        }
                    }
                }
            }
        }

        private AggregateCatalog _aggregateCatalog;

        public override IQueryable<ComposablePartDefinition> Parts
        {
            // Forwards to the aggregate, which holds only the catalogs added in the constructor.
            get { return this._aggregateCatalog.Parts; }
        }

        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            return this._aggregateCatalog.GetExports(definition);
        }
    }
}
