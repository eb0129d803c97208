/*
 * Checks that the grid extension methods add a column and a row bound to properties of a source
 * object. The definitions take the source's sizes at once and follow later changes.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.ComponentModel;
using norlenex.util;
using Xunit;

namespace norlenex.Tests.Util
{
    public partial class GridExtensionsTests
    {
        public partial class Sizes : ObservableObject
        {
            /// <summary>
            /// The generated Width and Height properties raise change notifications, and the bound
            /// definitions depend on them to follow later assignments.
            /// </summary>
            [ObservableProperty]
            private GridLength _width = new GridLength(30);

            [ObservableProperty]
            private GridLength _height = new GridLength(20);
        }

        /// <summary>
        /// A column and a row bound to source properties take the sizes the source holds, and
        /// follow them.
        /// </summary>
        [AvaloniaFact]
        public void BoundColumnAndRow_FollowTheSource()
        {
            var sizes = new Sizes();
            var grid = new Grid();
            grid.AddColumnWithBinding(sizes, nameof(Sizes.Width));
            grid.AddRowWithBinding(sizes, nameof(Sizes.Height));
            Assert.Equal((new GridLength(30), new GridLength(20)), (grid.ColumnDefinitions[0].Width, grid.RowDefinitions[0].Height));

            // New values after binding, 30 to 50 and 20 to 40, must reach index 0 of each
            // definition list, the grid's only column and row.
            sizes.Width = new GridLength(50);
            sizes.Height = new GridLength(40);
            Assert.Equal((new GridLength(50), new GridLength(40)), (grid.ColumnDefinitions[0].Width, grid.RowDefinitions[0].Height));
        }
    }
}
