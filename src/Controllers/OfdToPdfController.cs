/*
 * Converts OFD documents to PDF by posting base64 OFD data to the external converter at
 * AppParam.OfdToPdfUrl and returning the resulting PDF. getpdf reads a file under G:\, converts it
 * and streams the PDF straight back. transtopdf takes base64 OFD in a JSON body, returns the PDF
 * base64 and also parks it in the injected memory cache under the converter's file id, where
 * readPDF serves it once and deletes it. Each conversion sends one file and reads only the first
 * entry of the reply.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using OfdOnlineView.OfdToPdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace OfdOnlineView.Controllers
{
    /// <summary>
    /// The OfdToPdfController接口
    /// </summary>
    [Route("[controller]/[action]")]
    [ApiController]
    public class OfdToPdfController : Controller
    {
        private IMemoryCache _memoryCache;
        /// <summary>
        /// Static, so the timestamp entry below is written by the first controller instance in the
        /// process rather than on every request, since a controller is constructed per request.
        /// </summary>
        private static bool _setMemoryCache = false;
        public OfdToPdfController(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
            if (!_setMemoryCache)
            {
                _setMemoryCache = true;
                try
                {
                    MemoryCacheEntryOptions cacheEx = new MemoryCacheEntryOptions();
                    // With a one-minute absolute limit and a one-minute sliding window, the entry
                    // lasts at most one minute after it is created.
                    cacheEx.AbsoluteExpiration = DateTime.Now.AddMinutes(1);
                    cacheEx.SlidingExpiration = TimeSpan.FromMinutes(1);
                    _memoryCache.Set("timestamp", DateTime.Now.ToString(), cacheEx);
                }
                catch (Exception)
                {
                }
            }
        }
        #region 分割符
        /// <summary>
        /// 测试pdf访问地址：http://127.0.0.1:9280/OfdToPdf/getpdf?path=test.pdf
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage getpdf(string path)
        {
            //获取ofd文件的base64格式
            var baseDir = System.IO.Path.GetFullPath("G:\\");
            // The requested path is appended to the base and normalized; if the full result does
            // not begin with G:\ (case-insensitive), 400 is returned before any file is read.
            var input_file = System.IO.Path.GetFullPath("G:\\" + path);
            if (!input_file.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                HttpResponseMessage badRequest = new HttpResponseMessage();
                badRequest.StatusCode = System.Net.HttpStatusCode.BadRequest;
                return badRequest;
            }
            string ofdContentBase64 = FileToBase64(input_file);
            var input = new OfdToPdfInput();
            // A fresh 32-hex-digit id serves as both ClientData and the file id, so the reply can
            // be matched to this request.
            var taskid = Guid.NewGuid().ToString("N");
            input.ClientData = taskid;
            input.ListOfdFileInput = new List<OfdFileInput>() { new OfdFileInput() { OfdFileID = taskid, FileName = "123", OfdFileDataBase64 = ofdContentBase64 } };
            var postdata = JsonConvert.SerializeObject(input);
            NameValueCollection param = new NameValueCollection();
            param.Add("input", postdata);
            WebClient wc = new WebClient();
            // Posts the JSON as a single form field named input; the call blocks until the
            // converter answers.
            byte[] arr = wc.UploadValues(AppParam.OfdToPdfUrl, "POST", param);

            var strout = System.Text.Encoding.UTF8.GetString(arr);
            var outputInfo = JsonConvert.DeserializeObject<OfdToPdfOutput>(strout);
            // Only the first converted file is used, matching the single file sent.
            var stroutput64 = outputInfo.ListOfdFileOutput[0].PdfDataBase64;
            #region 转换为httpResponseMessage
            HttpResponseMessage result = new HttpResponseMessage();
            // An empty or missing PDF payload is reported as 410 Gone rather than as an error.
            if (!string.IsNullOrEmpty(stroutput64))
            {
                var pdfByte = Convert.FromBase64String(stroutput64);
                result.StatusCode = System.Net.HttpStatusCode.OK;
                result.Content = new ByteArrayContent(pdfByte);
                result.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/pdf");
            }
            else
            {
                result.StatusCode = System.Net.HttpStatusCode.Gone;
            }
            #endregion
            return result;
        }
        [HttpGet]
        public HttpResponseMessage readPDF(string file)
        {
            try
            {
                // Reading then removing makes each cached PDF retrievable once; a second call with
                // the same id, or one after the ten-minute expiry, gets 410 Gone.
                var str64 = _memoryCache.Get<string>(file);
                _memoryCache.Remove(file);
                HttpResponseMessage result = new HttpResponseMessage();
                if (!string.IsNullOrEmpty(str64))
                {
                    var pdfByte = Convert.FromBase64String(str64);
                    result.StatusCode = System.Net.HttpStatusCode.OK;
                    result.Content = new ByteArrayContent(pdfByte);
                    result.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/pdf");
                }
                else
                {
                    result.StatusCode = System.Net.HttpStatusCode.Gone;
                }
                return result;
            }
            catch (Exception)
            {
                // Any failure, such as a cached value that is not valid base64, yields 500 with no
                // body.
                HttpResponseMessage result = new HttpResponseMessage();
                result.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                return result;
            }
        }
        [HttpPost]
        public JsonResult transtopdf(object inputContent)
        {
            try
            {
                // The body's string form is parsed as JSON text and must carry a base64str
                // property holding the OFD data.
                var strinput = inputContent.ToString();
                var inputInfo = JsonConvert.DeserializeObject<OfdInputInfo>(strinput);
                OfdToPdfOutput outputinfo = functionOfdToPdf(inputInfo.base64str);
                var ofdFileInfo = outputinfo.ListOfdFileOutput[0];
                // A converter-side failure is reported in the JSON state field with the
                // converter's message appended; the HTTP response itself is an ordinary JSON
                // result.
                if (!ofdFileInfo.OK)
                {
                    return Json(new { state = 500, Message = "转pdf失败！" + ofdFileInfo.Message });
                }
                //获取pdf的base64格式
                var tempstr64 = ofdFileInfo.PdfDataBase64;
                // The key is the id echoed back by the converter, which readPDF expects as its
                // file parameter. An entry that readPDF never fetches expires after ten minutes.
                _memoryCache.Set(ofdFileInfo.OfdFileID, tempstr64, TimeSpan.FromMinutes(10));
                return Json(new { state = 200, picid = ofdFileInfo.OfdFileID, base64pdf = tempstr64 });
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, the network call or a missing first reply entry end up
                // here as state 500.
                return Json(new { state = 500, Message = "ofd转换pdf时发生异常！" + ex.Message });
            }
        }
        /// <summary>
        /// Builds the same single-file request as getpdf, with FileName fromWebView, and returns
        /// the whole deserialized reply so the caller can check OK and Message.
        /// </summary>
        private OfdToPdfOutput functionOfdToPdf(string ofdContentBase64)
        {
            var input = new OfdToPdfInput();
            var taskid = Guid.NewGuid().ToString("N");
            input.ClientData = taskid;
            input.ListOfdFileInput = new List<OfdFileInput>() { new OfdFileInput() { OfdFileID = taskid, FileName = "fromWebView", OfdFileDataBase64 = ofdContentBase64 } };
            var postdata = JsonConvert.SerializeObject(input);
            NameValueCollection param = new NameValueCollection();
            param.Add("input", postdata);
            WebClient wc = new WebClient();
            byte[] arr = wc.UploadValues(AppParam.OfdToPdfUrl, "POST", param);
            var strout = System.Text.Encoding.UTF8.GetString(arr);
            return JsonConvert.DeserializeObject<OfdToPdfOutput>(strout);
        }
        #endregion

        #region base64编码
        /// <summary>
        /// 文件转化成Base64字符串
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string FileToBase64(string fileName)
        {
            string file = null;
            try
            {
                // Reads the whole file into one buffer sized to its length and returns it as
                // base64; exceptions propagate to the caller.
                System.IO.FileStream inputFile = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                byte[] buffer = new byte[inputFile.Length];
                inputFile.Read(buffer, 0, buffer.Length);
                file = Convert.ToBase64String(buffer);
                inputFile.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return file;

        }
        #endregion
    }
    /// <summary>
    /// Shape of the transtopdf request body; only base64str is read.
    /// </summary>
    internal class OfdInputInfo
    {
        public string base64str { get; set; }
    }
}
