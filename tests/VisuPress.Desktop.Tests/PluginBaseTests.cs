/*
 * Builds a plug-in library at run time, optionally signs it with an RSA key, and checks how many
 * parts VPPCatalog finds under the plug-in root for a given list of public keys. Each test gets
 * its own folder and key, so the four cases cover a known key, no signature, a foreign key and an
 * empty key list without affecting each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using VisuPressPlugins;
using Xunit;

namespace VisuPress.Desktop.Tests
{
    public class PluginBaseTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so libraries from different tests never share a root.
        /// </summary>
        private readonly string m_PluginRoot = Path.Combine(Path.GetTempPath(), "vpp_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// A fresh 1024-bit key per instance; only its public half is handed to the catalog.
        /// </summary>
        private readonly RSACryptoServiceProvider m_Key = new RSACryptoServiceProvider(1024);

        public void Dispose()
        {
            m_Key.Dispose();
            // Failures while deleting are ignored so that cleanup never makes a passing test fail.
            try { Directory.Delete(m_PluginRoot, true); } catch (Exception) { }
        }

        /// <summary>
        /// Writes a plug-in library with one exported part into a subfolder of the plug-in root.
        /// </summary>
        private string WritePluginLibrary()
        {
            // A new assembly name on every call keeps the written libraries distinct.
            string name = "Probe" + Guid.NewGuid().ToString("N");
            string dir = Path.Combine(m_PluginRoot, name);
            Directory.CreateDirectory(dir);

            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, dir);
            ModuleBuilder mb = ab.DefineDynamicModule(name, name + ".dll");
            TypeBuilder tb = mb.DefineType("ProbePlugin", TypeAttributes.Public | TypeAttributes.Class);
            // The parameterless Export attribute plus the public default constructor make the type
            // exactly one exportable part, which the accepting test counts.
            tb.SetCustomAttribute(new CustomAttributeBuilder(typeof(ExportAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
            tb.DefineDefaultConstructor(MethodAttributes.Public);
            tb.CreateType();
            ab.Save(name + ".dll");

            return Path.Combine(dir, name + ".dll");
        }

        private static void Sign(string file, RSA key)
        {
            byte[] signature = key.SignData(File.ReadAllBytes(file), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            File.WriteAllBytes(file + ".sig", signature);
        }

        [Fact]
        public void VPPCatalog_AcceptsLibrarySignedWithKnownKey()
        {
            Sign(WritePluginLibrary(), m_Key);

            // ExportParameters(false) gives the public key only, which is all the catalog needs to
            // verify.
            var catalog = new VPPCatalog(m_PluginRoot, new List<RSAParameters> { m_Key.ExportParameters(false) });

            Assert.Single(catalog.Parts);
        }

        [Fact]
        public void VPPCatalog_RefusesUnsignedLibrary()
        {
            WritePluginLibrary();

            var catalog = new VPPCatalog(m_PluginRoot, new List<RSAParameters> { m_Key.ExportParameters(false) });

            Assert.Empty(catalog.Parts);
        }

        [Fact]
        public void VPPCatalog_RefusesLibrarySignedWithOtherKey()
        {
            using (var otherKey = new RSACryptoServiceProvider(1024))
            {
                // The other key is disposed once it has signed, so the catalog can only check
                // against m_Key, which did not sign this library.
                Sign(WritePluginLibrary(), otherKey);
            }

            var catalog = new VPPCatalog(m_PluginRoot, new List<RSAParameters> { m_Key.ExportParameters(false) });

            Assert.Empty(catalog.Parts);
        }

        [Fact]
        public void VPPCatalog_LoadsNothingWithoutKeys()
        {
            Sign(WritePluginLibrary(), m_Key);

            // The library has a valid signature, but with no keys at all the catalog is expected
            // to yield no parts.
            var catalog = new VPPCatalog(m_PluginRoot, new List<RSAParameters>());

            Assert.Empty(catalog.Parts);
        }
    }
}
