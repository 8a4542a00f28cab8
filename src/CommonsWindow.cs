using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SurveyStats
{
    public static class CommonsWindow
    {
        /// <summary>
        /// Flashes the given color property of the control to red and back. AutoReverse returns it
        /// to its own color, so nothing has to reset it afterwards.
        /// </summary>
        public static void HighlightError(Control control, string property)
        {
            ColorAnimation animation = new ColorAnimation(Colors.Red, TimeSpan.FromMilliseconds(500));
            animation.AutoReverse = true;
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Begin(control);
        }
    }
}
