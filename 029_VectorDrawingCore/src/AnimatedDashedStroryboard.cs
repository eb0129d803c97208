/*
 * A Storyboard holding one endless one-second animation of StrokeDashOffset from 0 to 2. It names
 * only the property, so the caller chooses which element it moves.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows;

namespace VectorDrawing.Core
{
    public class AnimatedDashedStroryboard : Storyboard
    {
        public AnimatedDashedStroryboard()
        {
            DoubleAnimation animation = new DoubleAnimation();

            animation.From = 0;
            animation.To = 2;
            animation.Duration = new Duration(TimeSpan.FromSeconds(1.0));
            animation.RepeatBehavior = RepeatBehavior.Forever;

            Storyboard.SetTargetProperty(animation, new PropertyPath("StrokeDashOffset"));

            this.Children.Add(animation);
        }
    }
}
