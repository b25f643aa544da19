/*
 * Fills the three value labels built by InitializeComponent with an update's description, size and
 * release date. Formatting failures are logged, leaving the raw byte count or an empty date.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Gui.FlowScreens
{
	public partial class DescriptionPanel : UserControl
	{
		public DescriptionPanel()
		{
			InitializeComponent();
		}

		public void SetText(string description, long size, string date)
		{
			this.labelUpdateDescription.Text = description;

			this.labelUpdateSize.Text = FormatSizeString(size);

			this.labelUpdateReleaseDate.Text = FormatReleaseDateString(date);
		}

		private static string FormatSizeString(long size)
		{
			string formattedString = size.ToString();
			try
			{
				// 1048576 bytes is 1024 × 1024, so 1572864 becomes "1.50 MB" and 512 becomes "0.50
				// KB".
				if (size >= 1048576)
				{
					formattedString = string.Format("{0:0.00} MB", size / 1024f / 1024f);
				}
				else
				{
					formattedString = string.Format("{0:0.00} KB", size / 1024f);
				}
			}
			catch (Exception exception)
			{
				EventLogger.WriteException(
					string.Format("Exception occured when formatting size string. Error message: {0}", exception.Message));
			}
			return formattedString;
		}

		private static string FormatReleaseDateString(string date)
		{
			string formattedString = "";
			if (!string.IsNullOrEmpty(date))
			{
				try
				{
					var pattern = new Regex("-|/");
					// Limit 3 keeps extra separators in the last part, so "2015-03-07-x" fails the
					// day parse, while "2015/03/07" reads year, month, day.
					string[] parts = pattern.Split(date, 3);
					if (parts.Length == 3)
					{
						int year, month, day;
						bool isYearValid = int.TryParse(parts[0], out year);
						bool isMonthValid = int.TryParse(parts[1], out month);
						bool isDayValid = int.TryParse(parts[2], out day);
						if (isYearValid && isMonthValid && isDayValid)
						{
							try
							{
								// A parsed but impossible date such as month 13 throws here and is
								// logged, so the result stays empty.
								var dateObj = new DateTime(year, month, day);
								// The short date pattern comes from the current culture.
								formattedString = dateObj.ToShortDateString();
							}
							catch (ArgumentOutOfRangeException argumentException)
							{
								EventLogger.WriteError(
									string.Format("The date {0}/{1}/{2} is out of range. Error message: {3}",
									year, month, day, argumentException.Message));
							}
						}
					}
				}
				catch (Exception exception)
				{
					EventLogger.WriteException(
						string.Format("Exception occured when formatting release date string. Error message: {0}",
						exception.Message));
				}
			}
			return formattedString;
		}
	}
}
