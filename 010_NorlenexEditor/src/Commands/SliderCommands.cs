/*
 * Static ICommand properties for slider buttons, each a RelayCommand whose parameter is the Slider
 * to change. The scale methods multiply or divide the value by 1.2 and clamp it; the others step
 * it by LargeChange or by a fixed 0.1.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;

namespace norlenex.Editor.Commands
{
    public static class SliderCommands
    {
        /// <summary>
        /// The expression body builds a new command instance on every access.
        /// </summary>
        public static ICommand IncreaseScaleCommand => new RelayCommand<Slider>(IncreaseScale);

        /// <summary>
        /// Multiplies by 1.2 and clamps to Maximum: 10 becomes 12, or 11 when Maximum is 11.
        /// SetCurrentValue changes the value while keeping any binding on Value.
        /// </summary>
        public static void IncreaseScale(object sender)
        {
            var slider = sender as Slider;
            var newValue = slider!.Value * 1.2;
            if (newValue > slider.Maximum)
            {
                newValue = slider.Maximum;
            }
            slider.SetCurrentValue(Slider.ValueProperty, newValue);
        }

        public static ICommand DecreaseScaleCommand => new RelayCommand<Slider>(DecreaseScale);

        /// <summary>
        /// Divides by 1.2 and clamps to Minimum: 10 becomes about 8.33, or 9 when Minimum is 9.
        /// </summary>
        public static void DecreaseScale(Slider slider)
        {
            var newValue = slider.Value / 1.2;
            if (newValue < slider.Minimum)
            {
                newValue = slider.Minimum;
            }
            slider.SetCurrentValue(Slider.ValueProperty, newValue);
        }

        public static ICommand IncreaseLargeCommand => new RelayCommand<Slider>(IncreaseLarge);

        private static void IncreaseLarge(Slider? slider)
        {
            // The step methods assign Value directly and do no clamping themselves; a null
            // parameter is ignored.
            if (slider is not null)
                slider.Value += slider.LargeChange;
        }

        public static ICommand DecreaseLargeCommand => new RelayCommand<Slider>(DecreaseLarge);

        private static void DecreaseLarge(Slider? slider)
        {
            if (slider is not null)
                slider.Value -= slider.LargeChange;
        }

        public static ICommand DecreaseCommand => new RelayCommand<Slider>(Decrease);

        private static void Decrease(Slider? slider)
        {
            if (slider is not null)
                slider.Value -= slider.LargeChange;
        }

        public static ICommand IncreaseCommand => new RelayCommand<Slider>(Increase);

        private static void Increase(Slider? slider)
        {
            if (slider is not null)
                slider.Value += slider.LargeChange;
        }

        public static ICommand DecreaseSmallCommand => new RelayCommand<Slider>(DecreaseSmall);

        private static void DecreaseSmall(Slider? slider)
        {
            // A fixed step of 0.1, independent of the slider's SmallChange.
            if (slider is not null)
                slider.Value -= .1;
        }

        public static ICommand IncreaseSmallCommand => new RelayCommand<Slider>(IncreaseSmall);

        private static void IncreaseSmall(Slider? slider)
        {
            if (slider is not null)
                slider.Value += .1;
        }
    }
}
