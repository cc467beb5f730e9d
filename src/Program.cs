/*
 * Starts the ASP.NET Core web host on the address read from host.json, with Startup supplying
 * services and the request pipeline.
 */
using System;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
namespace OfdOnlineView
{
    public class Program
    {
        public static void Main(string[] args)
        {
            try
            {
                BuildWebHost(args).Run();
            }
            catch (Exception ex)
            {
                // Any exception from building or running the host is printed and Main returns.
                Console.WriteLine("app start error! " + ex.Message);
            }
        }

        public static IWebHost BuildWebHost(string[] args)
        {
            var builder = new ConfigurationBuilder()
             .SetBasePath(Environment.CurrentDirectory)
                   .AddJsonFile("host.json");
            var config = builder.Build();
            return WebHost.CreateDefaultBuilder(args)
                .UseUrls(AppParam.WebUrl)
                .UseStartup<Startup>()
                .Build();
        }
    }
}
