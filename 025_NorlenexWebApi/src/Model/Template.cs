using Norlenex.Templates.Cloud;
using System;
using System.Collections.Generic;

namespace Norlenex.WebApi.Model
{
	/// <summary>
	/// Cloud label template with its print settings; the string fields set in the constructor start
	/// empty rather than null.
	/// </summary>
	public class Template
	{
		public Template()
		{
			// Empty strings and an empty list let callers read these fields without null checks;
			// every other string starts as null.
			this.adaptationModel = String.Empty;
			this.arrayModel = new List<int>();
			this.tTemplateIdentification = String.Empty;
			this.series = String.Empty;
		}

		/// <summary>
		/// 模板ID
		/// </summary>
		public string template_id { get; set; }

		/// <summary>
		/// content
		/// </summary>
		public string content { get; set; }

		/// <summary>
		/// 模板名称
		/// </summary>
		public string template_name { get; set; }

		/// <summary>
		/// 背景图Url
		/// </summary>
		public string background_image { get; set; }

		/// <summary>
		/// 背景图 Base 64
		/// </summary>
		public string tempBitmap { get; set; }

		/// <summary>
		/// 宽度
		/// </summary>
		public double width { get; set; }

		/// <summary>
		/// 高度
		/// </summary>
		public double height { get; set; }

		/// <summary>
		/// 偏移量 X
		/// </summary>
		public double offset_x { get; set; }

		/// <summary>
		/// 偏移量 Y
		/// </summary>
		public double offset_y { get; set; }

		/// <summary>
		/// 预览图URL
		/// </summary>
		public string preview_image { get; set; }

		/// <summary>
		/// 打印方向
		/// </summary>
		public int print_direction { get; set; }

		/// <summary>
		/// 浓度
		/// </summary>
		public int print_concentration { get; set; }

		/// <summary>
		/// 速度
		/// </summary>
		public int print_speed { get; set; }

		/// <summary>
		/// 纸张类型
		/// </summary>
		public int paper_type { get; set; }

		/// <summary>
		/// 缝隙长度
		/// </summary>
		public string gap_length { get; set; }

		/// <summary>
		/// 品类ID
		/// </summary>
		public string classification_id { get; set; }

		/// <summary>
		/// 模板显示客户端类型：0.手机，1.平板
		/// </summary>
		public int client_type { get; set; }

		/// <summary>
		/// 下载量
		/// </summary>
		public int download_num { get; set; }

		/// <summary>
		/// 标签方向
		/// </summary>
		public int paperDirection { get; set; }

		/// <summary>
		/// 尾缆方向
		/// </summary>
		public int tailDirection { get; set; }

		/// <summary>
		/// 尾缆长度
		/// </summary>
		public double tailLength { get; set; }

		/// <summary>
		/// 数模转换比例尺
		/// </summary>
		public int proportion { get; set; }

		/// <summary>
		/// 适配型号字符串（数据シリアライズ化）
		/// </summary>
		public string adaptationModel { get; set; }

		/// <summary>
		/// 适配型号集
		/// </summary>
		public List<int> arrayModel { get; set; }

		/// <summary>
		/// 锡管标识枚举类
		/// </summary>
		public int cableLabel { get; set; }

		/// <summary>
		/// 规格标识类型
		/// </summary>
		public string tSpecificationType { get; set; }

		/// <summary>
		///  规格标识
		/// </summary>
		public string tTemplateIdentification { get; set; }

		/// <summary>
		/// 模板表格Content
		/// </summary>
		public string tExcelContent { get; set; }

		/// <summary>
		/// 模板表格状态
		/// </summary>
		public int tExcelState { get; set; }

		/// <summary>
		/// 模板表格名称
		/// </summary>
		public string tExcelName { get; set; }

		/// <summary>
		/// 线缆标签wdfcab格式
		/// </summary>
		public string wdfcab { get; set; }

		/// <summary>
		/// 当前模板对应的模板数据库原文
		/// </summary>
		public string templateContent { get; set; }

		/// <summary>
		/// 镜象标签类型
		/// </summary>
		public int mirrorLabelType { get; set; }

		/// <summary>
		/// RFID模式，-1：不包含 0：ENTRY 1：EXIT 
		/// </summary>
		public int rfidMode { get; set; }

		/// <summary>
		/// RFID数据集计算模式
		/// </summary>
		public int rfidDataMode { get; set; }

		/// <summary>
		/// RFID状态
		/// </summary>
		public int rfidDataStep { get; set; }

		/// <summary>
		/// RFID内容
		/// </summary>
		public string rfidContent { get; set; }

		/// <summary>
		/// RFID数据
		/// </summary>
		public int rfidDataSourceColIndex { get; set; }

		/// <summary>
		/// RFID数据来源列名
		/// </summary>
		public string rfidDataSourceColName { get; set; }

		/// <summary>
		/// 模板Series
		/// </summary>
		public string series { get; set; }

		/// <summary>
		/// 定长打印长度
		/// </summary>
		public int fixedLength { get; set; }

		/// <summary>
		/// 更新时间
		/// </summary>
		public string updateTime { get; set; }

		/// <summary>
		///  对齐方式
		/// </summary>
		public int alignment { get; set; }

		/// <summary>
		/// 免切刀长度
		/// </summary>
		public int blankArea { get; set; }

		/// <summary>
		/// 顺序号
		/// </summary>
		public int order_num { get; set; }

		/// <summary>
		/// No meaning is given for this field beyond its name; it is carried as a plain string.
		/// </summary>
		public string tLanguageId { get; set; }

		/// <summary>
		/// 缩管打印的字段设置
		/// </summary>
		public List<ParagraphInfo> templateTubeParagraph { get; set; }

		/// <summary>
		/// 耗材Id
		/// </summary>
		public string consumablesSpecId { get; set; }

		/// <summary>
		/// 重复打印次数
		/// </summary>
		public int repeatNum { get; set; }

		/// <summary>
		/// 整行打印方式的打印块总长度
		/// </summary>
		public int? fullParagraphLength { get; set; }

		/// <summary>
		/// 整行打印方式的打印块中间的空白区块长度
		/// </summary>
		public int? fullParagraphBlankArea { get; set; }

		/// <summary>
		/// 上下剪刀间空白区长度
		/// </summary>
		public double upLowBlankArea { get; set; }

		/// <summary>
		/// 模板的版本信息
		/// </summary>
		public string templateVersion { get; set; }
	}
}
