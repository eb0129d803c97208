/*
 * Value sets used by elements, spread over several namespaces: serial number formats, size
 * constraints, date and time patterns, image mode, path shapes, corner, line and cap styles, table
 * borders and terminal direction. They hold no behavior. Most start at zero in declaration order,
 * but CornerType and BorderType start at -1.
 */
namespace Norlenex.Documents.Elements
{
	public enum SerialNumberFormat
	{
		Number,
		FixedDigits_2,
		FixedDigits_3,
		UpperCaseLetter,
		LowerCaseLetter,
	}

	public enum SizeType
	{
		Any,
		Square,
		Uniform,
	}
}

namespace Norlenex.Documents.Elements.DateTimes
{
	public enum DateTimeType
	{
		Now,
		Custom,
	}

	public enum DateFormat
	{
		None,
		yyyyMMdd,
		yyyyMM,
		MMdd,
		yyyy_MM_dd,
		yyyy_MM,
		MM_dd,
		yyyy__MM__dd,
		yyyy__MM,
		MM__dd,
	}

	public enum TimeFormat
	{
		None,
        HHmmss,
		HHmm,
		mmss
	}
}

namespace Norlenex.Documents.Elements.Image
{
	public enum ImageType
	{
		Default,
		BlackWhite,
	}
}

namespace Norlenex.Documents.Elements.Paths
{
	public enum CornerType
	{
        /// <summary>
        /// None is -1, so Normal takes 0; a CornerType field left at its default reads as Normal,
        /// not None.
        /// </summary>
        None = -1,
        Normal,
        Round,
        Sunken,
        Bevel,
        ContraAngle,
    }

	public enum Strech
	{
		None,
		Fill
	}

	public enum ArrowDirection
	{
		Left,
		Right,
	}

	public enum LineType
	{
		Solid,
		Dotted,
		Dotted3_1,
		Dotted10_4,
		Dotted18_8,
		Dotted10_4_2_4,
		Dotted10_4_2_4_2_4,
	}

	public enum EllipseType
	{
		Circle,
		Ellipse,
    }

	/// <summary>
	/// Lets code read or set a corner style on any implementer without knowing its concrete class.
	/// </summary>
	public interface IHasConerType
	{
		CornerType CornerType
		{
			get;
			set;
		}
	}

    public enum CapType
    {
        Normal,   // 普通线段
        Arrow,    // 空心箭头
        SolidArrow, // 实心箭头
        Round,    // 圆头
    }


    /// <summary>
    /// Members take implicit values from 0 in order, so Rectangle is 0 and LineWithCaps is 28;
    /// inserting or moving a member renumbers every member after it.
    /// </summary>
    public enum PathType
    {
        Rectangle,//长方形
        RoundedRectangle,//圆角长方形
        Ellipse,//椭圆
        Circle,//圆形
        RegularPolygon,//正多边形
        Arrow,//箭头
        Arch,//圆弧，拱桥
        Cone,  // 喇叭
        SVG,   //SVG
        Triangle,//三角形
        Ring,   // 圆环，按钮
        Frame,   // 相框
        Trapezoid, // 梯形
        Parallelogram, // 平行四边形
        Cross, // 十字
        Crescent, // 月牙
        NoSymbol, // 禁止符
        Heart, // 心形
        Chord, // 弓形
        LShape, // L形
        TShape, // T形
        UShape, // U形
        Brackets, // 方形圆括号
        CornerMask, // 角遮罩
        Arc,  // 圆弧
        Sector, // 扇形
        Star,  // 五角星
        Flag,   // 旗帜
        LineWithCaps, // 带型头的线
    }
}

namespace Norlenex.Documents.Elements.Tables
{
	public enum BorderType
	{
		/// <summary>
		/// Same layout as CornerType: None is -1, so the zero default is Solid.
		/// </summary>
		None = -1,
		Solid,
		Dotted,
	}
}

namespace Norlenex.Documents.Elements.Terminals
{
	public enum TerminalDirection
	{		
		Horizontal,
		Vertical,
	}
}
