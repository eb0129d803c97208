/*
 * Edits an IPv4 address as four separately bound octet strings. Every write, whether direct or
 * through SetAddress, is cleaned to at most three digits with a value no greater than 255. Each
 * change raises notifications for the part and for the joined AddressText, then fires
 * AddressChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq;

namespace norlenex.Editor.ViewModels
{
    class IpAddressViewMode
    {
    }

    public class IpAddressViewModel : ObservableObject
    {
        private string part1;
        private string part2;
        private string part3;
        private string part4;
        public event EventHandler AddressChanged;

        /// <summary>
        /// 获取拼接后的完整地址，不包含端口号。
        /// </summary>
        public string AddressText => $"{Normalize(Part1)}.{Normalize(Part2)}.{Normalize(Part3)}.{Normalize(Part4)}";

        public string Part1
        {
            get => part1;
            set => SetPart(ref part1, value, nameof(Part1));
        }

        public string Part2
        {
            get => part2;
            set => SetPart(ref part2, value, nameof(Part2));
        }

        public string Part3
        {
            get => part3;
            set => SetPart(ref part3, value, nameof(Part3));
        }

        public string Part4
        {
            get => part4;
            set => SetPart(ref part4, value, nameof(Part4));
        }

        /// <summary>
        /// 根据传入的完整地址设置 IPv4 的四个分段。
        /// </summary>
        /// <param name="address">以点分表示的 IPv4 地址。</param>
        public void SetAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                // Each assignment goes through its setter, so listeners get a notification for
                // every part that actually changes.
                Part1 = Part2 = Part3 = Part4 = string.Empty;
                return;
            }

            // Segments past the fourth are ignored, and missing segments leave their parts empty;
            // for example "10.1" gives "10", "1", "", "".
            var segments = address.Split('.');
            Part1 = segments.Length > 0 ? SanitizeOctet(segments[0]) : string.Empty;
            Part2 = segments.Length > 1 ? SanitizeOctet(segments[1]) : string.Empty;
            Part3 = segments.Length > 2 ? SanitizeOctet(segments[2]) : string.Empty;
            Part4 = segments.Length > 3 ? SanitizeOctet(segments[3]) : string.Empty;
        }

        private void SetPart(ref string field, string value, string propertyName)
        {
            var sanitized = SanitizeOctet(value);
            // The cleaned value is compared, not the raw input, so typing "12a" over "12" changes
            // nothing and raises no events.
            if (field == sanitized)
            {
                return;
            }

            field = sanitized;
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(AddressText));
            AddressChanged?.Invoke(this, EventArgs.Empty);
        }

        private static string Normalize(string part)
        {
            return string.IsNullOrWhiteSpace(part) ? "0" : part;
        }

        internal static string SanitizeOctet(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // Non-digit characters are dropped and only the first three digits are kept, so
            // "1a2b3c4" becomes "123".
            var digits = new string(value.Where(char.IsDigit).ToArray());
            if (digits.Length > 3)
            {
                digits = digits.Substring(0, 3);
            }

            if (digits.Length == 0)
            {
                return string.Empty;
            }

            // Trailing digits are dropped until the value fits the octet range: "300" fails, then
            // "30" passes. "999" becomes "99".
            while (digits.Length > 0)
            {
                if (int.TryParse(digits, out var number) && number >= 0 && number <= 255)
                {
                    break;
                }

                digits = digits.Substring(0, digits.Length - 1);
            }

            return digits;
        }
    }
}
