/*
 * Collects host names for the machine's own IP addresses and trims them to a compact
 * address-to-name list. GetDnsEntriesForAllIPAddresses does a reverse DNS lookup for each unicast
 * address of every interface that is up. FilterRelevantDnsEntries then removes duplicate names and
 * short names already covered by a dotted one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Data.SqlTypes;

namespace SolleVo.Sources
{
    public static class NetworkHelper
    {
        /// <summary>
        /// Keys are address strings and values are host names. A failed reverse lookup stores an
        /// empty name rather than skipping the address. With onlyForIPv4 true, IPv6 addresses are
        /// left out.
        /// </summary>
        public static Dictionary<string, string> GetDnsEntriesForAllIPAddresses(bool onlyForIPv4 = false)
        {
            Dictionary<string, string> resultDict = new Dictionary<string, string>();

            // Iterate All Network Interfaces
            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in interfaces)
            {
                // Process only enabled interfaces.
                if (networkInterface.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                // Iterate All IP Addresses of the Interface
                UnicastIPAddressInformationCollection unicastAdressInfoCollection = networkInterface.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation unicastIPAdressInfo in unicastAdressInfoCollection)
                {
                    // Process only IPv4-Addresses if requested
                    bool isIPv4 = (unicastIPAdressInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

                    if (onlyForIPv4 == false || (onlyForIPv4 == true && isIPv4 == true))
                    {
                        try
                        {
                            // Each lookup may wait on DNS, so the total time grows with the number
                            // of addresses.
                            IPHostEntry hostEntry = Dns.GetHostEntry(unicastIPAdressInfo.Address);

                            resultDict.Add(unicastIPAdressInfo.Address.ToString(), hostEntry.HostName);
                        }
                        catch (Exception)
                        {
                            resultDict.Add(unicastIPAdressInfo.Address.ToString(), "");
                        }
                    }
                }
            }

            return resultDict;
        }

        public static Dictionary<string, string> FilterRelevantDnsEntries(Dictionary<string, string> dictDNSAdresses)
        {
            Dictionary<string, string> dictResult = new Dictionary<string, string>();

            if (dictDNSAdresses == null)
            {
                return dictResult;
            }

            // first keep only one address per hostname
            Dictionary<string, string> dictResult01 = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> dictPair in dictDNSAdresses)
            {
                if (dictResult01.ContainsKey(dictPair.Value) == false)
                {
                    // Inverting the map makes the host name the key, so only the first address
                    // enumerated for each name survives.
                    dictResult01.Add(dictPair.Value, dictPair.Key);
                }
            }

            // drop plain hostnames that are already covered by the first part of a dotted hostname
            HashSet<string> hashset = new HashSet<string>();

            foreach (KeyValuePair<string, string> dictPair in dictResult01)
            {
                if (dictPair.Key.Contains("."))
                {
                    // This holds the first label of the host name, not part of an address.
                    var ipPart = dictPair.Key.Split('.')[0];
                    hashset.Add(ipPart);
                }
            }

            foreach (KeyValuePair<string, string> dictPair in dictResult01)
            {
                if (dictPair.Key.Contains("."))
                {
                    dictResult.Add(dictPair.Value, dictPair.Key);
                }
                else
                {
                    if (!hashset.Contains(dictPair.Key))
                    {
                        dictResult.Add(dictPair.Value, dictPair.Key);
                    }
                }
            }
            

            return dictResult;
        }
    }
}
