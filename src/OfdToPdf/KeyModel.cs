using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace OfdOnlineView.OfdToPdf
{
    /// <summary>
    /// 输入参数
    /// </summary>
    public class OfdToPdfInput
    {
        /// <summary>
        /// 客户端数据
        /// </summary>
        public string ClientData { get; set; } //我可以任意定义指令的内容
        /// <summary>
        /// ofd文件数据（可多个格式到pdf转换）
        /// </summary>
        public List<OfdFileInput> ListOfdFileInput { get; set; } = new List<OfdFileInput>();
    }

    /// <summary>
    /// ofd文件信息
    /// </summary>
    public class OfdFileInput
    {
        /// <summary>
        /// OfdFileID 
        /// </summary>
        public string OfdFileID { get; set; } //请确保ID全局唯一（可用Guid.NewGuid().ToString("N")生成）
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; } //对应的ofd文件名
        /// <summary>
        /// ofd文件数据Base64字符串
        /// </summary>
        public string OfdFileDataBase64 { get; set; }

        /// <summary>
        /// 水印文字组（可空）
        /// </summary>
        public List<WatermarkText> WatermarkTextGroup { get; set; }
        /// <summary>
        /// 水印图片组（可空）
        /// </summary>
        public List<WatermarkImage> WatermarkImageGroup { get; set; }
    }

    /// <summary>
    /// 水印文字
    /// </summary>
    public class WatermarkText
    {
        /// <summary>
        /// The page this watermark applies to. Each page needs its own entry.
        /// </summary>
        public Int32 PageNum { get; set; } //注意：目前水印无法作用与扫描件ofd
        public string Text { get; set; } //水印文字
        public string FontName { get; set; } //字体名L"宋体",L"MS Song"等
        public float FontSize { get; set; } //字体高度
        /// <summary>
        /// A color packed into one 32-bit ARGB integer. Opaque colors have alpha 0xFF in the top
        /// byte, so as Int32 they are negative.
        /// </summary>
        public Int32 FontColor { get; set; } //水印文字颜色，ARGB格式，如黑色
        public float X { get; set; } //相对于当前页的水平位置
        public float Y { get; set; } //相对于当前页的垂直位置
        /// 水印水平对齐方式
        public EN_HorizontalAlignment HorizontalAlignment { get; set; }
        /// 水印垂直对齐方式
        public EN_VerticalAlignment VerticalAlignment { get; set; }
        /// <summary>
        /// Measured in degrees, not radians.
        /// </summary>
        public float RotationDegree { get; set; } //旋转角度，单位：度
        public Int32 BackgroundFillColor { get; set; } //背景填充颜色
        /// <summary>
        /// Four comma-separated values in the order left, top, right, bottom.
        /// </summary>
        public string BackgroundPadding { get; set; } //背景填充边距，多个以,分割，分别为左边边距,上边边距,右边边距,下边边距
        public float BackgroundLineWidth { get; set; }//背景外边框宽度
        public Int32 BackgroundLineColor { get; set; }//背景外边框颜色
    }

    /// <summary>
    /// 水印图片
    /// </summary>
    public class WatermarkImage
    {
        /// <summary>
        /// The page this image applies to. Each page needs its own entry.
        /// </summary>
        public Int32 PageNum { get; set; } //注意：目前水印无法作用与扫描件ofd
        public float X { get; set; } //相对于当前页的水平位置
        public float Y { get; set; } //相对于当前页的垂直位置
        public float Width { get; set; } //图片宽度
        public float Height { get; set; } //图片高度
        public float RotationDegree { get; set; } //旋转角度，单位：度
        /// <summary>
        /// The image is sent inline as base64, which adds about a third to its size in the request.
        /// </summary>
        public string ImageDataBase64 { get; set; } //图片数据Base64编码字符串
    }

    /// <summary>
    /// 水印水平对齐方式
    /// </summary>
    public enum EN_HorizontalAlignment
    {
        /// <summary>
        /// Newtonsoft writes enums as numbers by default, so the converter sees 0, 1 and 2.
        /// Renumbering these values changes the request, while renaming the members does not.
        /// </summary>
        靠左 = 0,
        居中 = 1,
        靠右 = 2
    };

    /// <summary>
    /// 水印垂直对齐方式
    /// </summary>
    public enum EN_VerticalAlignment
    {
        /// <summary>
        /// Serialized as numbers as well, so these values must match the horizontal ones in meaning
        /// for the converter.
        /// </summary>
        靠上 = 0,
        居中 = 1,
        靠下 = 2
    };

    /// <summary>
    /// 返回参数
    /// </summary>
    public class OfdToPdfOutput
    {
        /// <summary>
        /// 客户端数据（和输入的ClientData一一对应，原样返回，客户端可根据此回应来判断结果对应的任务）
        /// </summary>
        public string ClientData { get; set; }
        /// <summary>
        /// 服务端数据（服务端返回给客户端的扩展数据）
        /// </summary>
        public string ServerData { get; set; }

        /// <summary>
        /// ofd文件组信息（和输入对应）
        /// </summary>
        public List<OfdFileOutput> ListOfdFileOutput { get; set; } = new List<OfdFileOutput>();
    }

    /// <summary>
    /// ofd文件转出来的pdf信息
    /// </summary>
    public class OfdFileOutput
    {
        /// <summary>
        /// 该ofd文件转换结果是否成功
        /// </summary>
        public bool OK { get; set; }
        /// <summary>
        /// 消息（成功或出错原因）
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// OfdFileID（和输入对应）
        /// </summary>
        public string OfdFileID { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Pdf文件数据Base64字符串（针对该ofd文件转换得到的pdf）
        /// </summary>
        public string PdfDataBase64 { get; set; }
    }
}
