/*
 * Helpers that build a vertical, centred StackPanel holding one label of the caller's Label type
 * for each line of text.
 */
namespace Lorlerix.Device.Generic.UI
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    class Utils
    {
		/// <summary>
		/// Splits on '\n' only, so text with "\r\n" endings keeps a trailing carriage return in
		/// each label, and an empty string yields one empty label.
		/// </summary>
		public static StackPanel MakeMultilineLabel<LabelType>(string contents)
			where LabelType : Label, new()
		{
			return MakeMultilineLabel<LabelType>(contents.Split('\n'));
		}

		public static StackPanel MakeMultilineLabel<LabelType>(System.Collections.Generic.IEnumerable<string> contents)
			where LabelType : Label, new()
		{
			StackPanel answer = new StackPanel();
			answer.Orientation = Orientation.Vertical;
			answer.HorizontalAlignment = HorizontalAlignment.Center;
			answer.VerticalAlignment = VerticalAlignment.Center;

			foreach (string line in contents)
			{
				LabelType label = new LabelType();
				label.Content = line;
				answer.Children.Add(label);
			}

			return answer;
		}
    }
}
