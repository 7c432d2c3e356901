/*
 * Gives ListView rows alternating backgrounds: bound to a ListViewItem, it finds the item's index
 * in its ListView and picks a brush by parity. It converts one way only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace iCon
{
	public sealed class BackgroundConvertor : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter,
							  CultureInfo culture)
		{
			ListViewItem container = (ListViewItem)value;
			ListView listView = ItemsControl.ItemsControlFromItemContainer(container) as ListView;

			int index = listView.ItemContainerGenerator.IndexFromContainer(container);

			// Index 0 gives AliceBlue and index 1 gives White. An index of -1 (container not
			// found) gives -1 % 2 = -1, so White.
			if (index%2 == 0)
			{
				return Brushes.AliceBlue;
			}
			else
			{
				return Brushes.White;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter,
								  CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}

}
