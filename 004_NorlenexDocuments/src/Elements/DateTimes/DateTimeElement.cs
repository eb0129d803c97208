/*
 * A text element that shows a date and time. New instances use the current time, a year-month-day
 * date format and an hour-minute-second time format. The custom Date and Time values are strings,
 * and both start as "0".
 */
namespace Norlenex.Documents.Elements.DateTimes
{
    public class DateTimeElement : TextElement
    {
        public DateTimeElement()
        {
            DateFormat = DateFormat.yyyy_MM_dd;
            TimeFormat = TimeFormat.HHmmss;
            DateTimeType = DateTimeType.Now;
            Date = "0";
            Time = "0";
        }

        /// <summary>
        /// 日期格式
        /// </summary>
        public DateFormat DateFormat { get; set; }

        /// <summary>
        /// 时间格式
        /// </summary>
        public TimeFormat TimeFormat { get; set; }

        /// <summary>
        /// 日期时间类型
        /// </summary>
        public DateTimeType DateTimeType { get; set; }

        /// <summary>
        /// 自定义日期
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// 自定义时间
        /// </summary>
        public string Time { get; set; }
    }
}
