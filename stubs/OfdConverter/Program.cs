// Stand-in for the OFD-to-PDF conversion server that OfdOnlineView calls at ofdToPdfUrl (host.json).
// It serves the one route that the service posts to and hands the conversion to Ofdrw.Net.Converter.Pdf.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Newtonsoft.Json;
using OfdOnlineView.OfdToPdf;
using Ofdrw.Net.Converter.Pdf.Converters;

namespace OfdConverter
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var app = WebApplication.Create(args);
            // The whole request is the JSON of an OfdToPdfInput in the form field "input"; the answer
            // holds one OfdFileOutput per input file, in order.
            app.MapPost("/OfdFileToPdf", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync(new FormOptions { ValueLengthLimit = int.MaxValue });
                var input = JsonConvert.DeserializeObject<OfdToPdfInput>(form["input"]);
                var output = new OfdToPdfOutput { ClientData = input.ClientData };
                foreach (var file in input.ListOfdFileInput)
                {
                    var fileOutput = new OfdFileOutput { OfdFileID = file.OfdFileID, FileName = file.FileName };
                    try
                    {
                        using (var ofd = new MemoryStream(Convert.FromBase64String(file.OfdFileDataBase64)))
                        using (var pdf = new MemoryStream())
                        {
                            await new OfdToPdfConverter().ConvertAsync(ofd, pdf);
                            fileOutput.PdfDataBase64 = Convert.ToBase64String(pdf.ToArray());
                            fileOutput.OK = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        fileOutput.Message = ex.Message;
                    }
                    output.ListOfdFileOutput.Add(fileOutput);
                }
                return Results.Text(JsonConvert.SerializeObject(output), "application/json");
            });
            app.Run();
        }
    }
}
