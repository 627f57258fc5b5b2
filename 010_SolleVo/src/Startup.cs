/*
 * Configures the ASP.NET Core host: its services, its Kestrel endpoints with their certificates,
 * and the request pipeline. The constructor parses the URLS configuration value into parallel host
 * and port lists, which the Kestrel options callback in ConfigureServices later turns into
 * listeners. For each HTTPS entry, the callback looks up a server certificate. When none is found,
 * it runs the certificate companion and looks again, and it fails startup if the companion reports
 * an error. Configure then wires routing, authorization and controller endpoints, with HTTPS
 * redirection added unless UseHTTPWithoutRedirection is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using VisuPress;
using VisuPress.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

namespace SolleVo
{
    public class Startup
    {
        private string m_CertPWD;

        /// <summary>
        /// While false, Configure adds HTTPS redirection to the pipeline.
        /// </summary>
        private bool UseHTTPWithoutRedirection = false;

        public GeneralSettings m_FirstLoadedGeneralSettings;

        /// <summary>
        /// Host and port lists are parallel: index i of a host list pairs with index i of the
        /// matching port list.
        /// </summary>
        private List<string> m_lstHttpHostAddresses = new List<string>();
        private List<int> m_lstHttpPorts = new List<int>();
        private List<string> m_lstHttpsHostAddresses = new List<string>();
        private List<int> m_lstHttpsPorts = new List<int>();

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;

            // get Addresses from commandline parameter
            if (Configuration["URLS"] != null)
            {
                var urls = Configuration["URLS"].Split(';');

                if (urls != null)
                {
                    foreach (var url in urls)
                    {
                        if (url != null)
                        {
                            if (url.ToLower().StartsWith("https:"))
                            {
                                try
                                {
                                    Uri uri = new Uri(url);

                                    if (!m_lstHttpsPorts.Contains(uri.Port))
                                    {
                                        m_lstHttpsPorts.Add(uri.Port);
                                        m_lstHttpsHostAddresses.Add(uri.Host);
                                    }
                                }
                                catch (Exception uriEx)
                                {
                                    Logger.LogException($@"Unexpected error while parsing configured https address (hostname and port)!", uriEx);
                                }
                            }
                            else if (url.ToLower().StartsWith("http:"))
                            {
                                try
                                {
                                    Uri uri = new Uri(url);

                                    if (!m_lstHttpPorts.Contains(uri.Port))
                                    {
                                        m_lstHttpPorts.Add(uri.Port);
                                        m_lstHttpHostAddresses.Add(uri.Host);
                                    }
                                }
                                catch (Exception uriEx)
                                {
                                    Logger.LogException($@"Unexpected error while parsing configured http address (hostname and port)!", uriEx);
                                }
                            }
                        }
                    }
                }
            }

            m_lstHttpHostAddresses = null;
            m_lstHttpPorts = null;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddDbContext<DorroRixDBContext>();
            services.AddControllers();

            services.Configure<IISServerOptions>(options =>
            {
                // Raises the request body limit to int.MaxValue bytes, about 2 GB, for IIS
                // hosting; the Kestrel and form limits are raised the same way below.
                options.MaxRequestBodySize = int.MaxValue;
            });

            // This callback runs when Kestrel resolves its options, not during ConfigureServices,
            // so the certificate lookup and any companion run happen at server start.
            services.Configure<KestrelServerOptions>(serverOptions =>
            {
                serverOptions.Limits.MaxRequestBodySize = int.MaxValue;

                if (m_lstHttpHostAddresses != null && m_lstHttpPorts != null)
                {
                    for (int nIdx = 0; nIdx < m_lstHttpHostAddresses.Count; nIdx++)
                    {
                        var hostnameEntry = m_lstHttpHostAddresses[nIdx];
                        var portEntry = m_lstHttpPorts[nIdx];

                        // Only the literal name localhost binds to loopback. Any other host name
                        // listens on all IPv4 interfaces at that port.
                        if (hostnameEntry.ToLower() == "localhost")
                        {
                            serverOptions.ListenLocalhost(portEntry);
                        }
                        else
                        {
                            serverOptions.Listen(IPAddress.Any, portEntry);
                        }
                    }
                }

                if (m_lstHttpsHostAddresses != null && m_lstHttpsPorts != null)
                {
                    for (int nIdx = 0; nIdx < m_lstHttpsHostAddresses.Count; nIdx++)
                    {
                        var hostnameEntry = m_lstHttpsHostAddresses[nIdx];
                        var portEntry = m_lstHttpsPorts[nIdx];

                        // The certificate is chosen per host name, using the friendly name from
                        // settings.
                        X509Certificate2 serverCertificate = Certification.LoadCertificateFromStore(hostnameEntry, Properties.Settings.Default.CertificateFriendlyName);

                        if (serverCertificate == null)
                        {
                            string strAppPath = AppContext.BaseDirectory;
                            string filePathToCertCompanion = Path.Combine(strAppPath, @"CertCompanion.exe");

                            // Blocks until the companion process exits. An exit code of 0 counts
                            // as success, and the store is then searched again.
                            int ceCoRetVal = Certification.RunCertificationCompanion(filePathToCertCompanion, hostnameEntry, Properties.Settings.Default.CertificateFriendlyName, Properties.Settings.Default.RootCertificateFriendlyName);

                            if (ceCoRetVal == 0)
                            {
                                // Certification installed successfully
                                serverCertificate = Certification.LoadCertificateFromStore(hostnameEntry, Properties.Settings.Default.CertificateFriendlyName);
                            }
                            else
                            {
                                // Any non-zero code aborts startup by throwing from the options
                                // callback.
                                Exception cexc = new Exception($@"Certification installation failed!");
                                Logger.LogException($@"LoadCertificateFromFile() failed!", cexc);
                                throw cexc;
                            }
                        }

                        if (hostnameEntry.ToLower() == "localhost")
                        {
                            serverOptions.ListenLocalhost(portEntry, listenOptions =>
                            {
                                // The endpoint is restricted to HTTP/1.1, so HTTP/2 is not
                                // negotiated here.
                                listenOptions.Protocols = HttpProtocols.Http1;
                                listenOptions.UseHttps(serverCertificate);
                            });
                        }
                        else
                        {
                            serverOptions.Listen(IPAddress.Any, portEntry, listenOptions =>
                            {
                                listenOptions.Protocols = HttpProtocols.Http1;
                                listenOptions.UseHttps(serverCertificate);
                            });
                        }
                    }
                }
            });

            // Form value, multipart body and multipart header limits are lifted to int.MaxValue,
            // so form parsing does not cut off large uploads.
            services.Configure<FormOptions>(options =>
            {
                options.ValueLengthLimit = int.MaxValue;
                options.MultipartBodyLengthLimit = int.MaxValue;
                options.MultipartHeadersLengthLimit = int.MaxValue;
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // OnShutdown runs when the host begins stopping.
            var applicationLifetime = app.ApplicationServices.GetRequiredService<IHostApplicationLifetime>();
            applicationLifetime.ApplicationStopping.Register(OnShutdown);

            // install developer exception page if development mode is enabled
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            if (UseHTTPWithoutRedirection == false)
            {
                app.UseHttpsRedirection();
            }

            // UseRouting must come before UseAuthorization and UseEndpoints so that authorization
            // sees the selected endpoint.
            app.UseRouting();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }

        private void OnShutdown()
        {
        }
    }
}
