/*
 * Reads the listen address and the converter endpoint from host.json in the working directory,
 * once, when either static property is first touched, and prints both to the console.
 */
using System;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace OfdOnlineView
{
    /// <summary>
    /// 程序配置参数
    /// </summary>
    public class AppParam
    {
        /// <summary>
        /// web监听地址
        /// </summary>
        public static string WebUrl { get; private set; }

        /// <summary>
        /// ofd转pdfurl地址
        /// </summary>
        public static string OfdToPdfUrl { get; private set; }
        static AppParam()
        {
            try
            {
                var builder = new ConfigurationBuilder()
                   .SetBasePath(Environment.CurrentDirectory)
                   .AddJsonFile("host.json");
                var config = builder.Build();
                WebUrl = config["webUrl"];
                Console.WriteLine("webUrl:" + WebUrl);
                OfdToPdfUrl = config["ofdToPdfUrl"];
                Console.WriteLine("ofdToPdfUrl:" + OfdToPdfUrl);
            }
            catch (Exception ex)
            {
                // If host.json is missing or unreadable, both properties stay null and only this
                // message records it.
                Console.WriteLine("AppParam init exception:" + ex.Message );
            }
        }
    }
}
