namespace Norlenex.WebApi.Model
{
	/// <summary>
	/// Product line a printer series belongs to; values start at 1.
	/// </summary>
	public enum PrinterSeriesColourTypeCaseType
	{
		/// <summary>
		/// 行业
		/// </summary>
		Industry = 1,

		/// <summary>
		/// 家庭
		/// </summary>
		Household = 2,

		/// <summary>
		/// 灵蛇标识
		/// </summary>
		TubeMarking = 3
	}

	/// <summary>
	/// Colour theme for a printer series; values start at 1, so 0 matches no theme.
	/// </summary>
	public enum PrinterSeriesColourTypeThemeType
	{
		/// <summary>
		/// 蓝色系
		/// </summary>
		Blue = 1,

		/// <summary>
		/// 粉色系
		/// </summary>
		Pink = 2
	}
}
