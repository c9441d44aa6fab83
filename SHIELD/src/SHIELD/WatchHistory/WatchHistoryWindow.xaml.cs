/*
 * Shows a viewer's watch progress as a folder tree and their watch history for a date range in a
 * grid, and exports that grid to a PDF. On load, package names, per-file progress and history are
 * fetched on a worker thread. Each progress row is then passed to CreateTree on the UI thread.
 * CreateTree adds the file as a leaf and adds its time and counts into every folder above it. The
 * search button reloads only the grid. CustomComparer orders names that start with digits by their
 * leading number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using Microsoft.Win32;
using SHIELD;
using SHIELD.Helpers;
using SMP_WINDOWS;
using Image = System.Windows.Controls.Image;
using TextAlignment = System.Windows.TextAlignment;

namespace SHIELD.WatchHistory
{
	/// <summary>
	/// Interaction logic for WatchHistoryWindow.xaml
	/// </summary>
	public partial class WatchHistoryWindow : Window
	{
		/// <summary>
		/// Per-file progress rows, loaded once at window load. CreateTree changes ReviewCount and
		/// WatchedTimeInSec on these objects in place.
		/// </summary>
		List<WatchItem> watchProgress;
		/// <summary>
		/// Root folder nodes bound to ProgressTree. Adding a root replaces this field with a new
		/// sorted list, so the binding made after the build loop reads the final list.
		/// </summary>
		List<TreeViewItem> watchTree;
		/// <summary>
		/// Grid rows for the selected dates; each search replaces the whole list.
		/// </summary>
		private List<WatchItem> watchHistoryData;
		/// <summary>
		/// Every folder node at every depth, never a leaf file. CreateTree finds a folder by its
		/// name together with its Parent path, so two folders with the same name under different
		/// parents stay apart.
		/// </summary>
		private readonly List<TreeViewItem> allWatchItems;
		/// <summary>
		/// Names matched against a file's top folder; these must be loaded before CreateTree runs.
		/// </summary>
		private List<TBL_ONLINE_PACKAGE> onlinePackages;

		public WatchHistoryWindow()
		{
			InitializeComponent();
			watchTree = new List<TreeViewItem>();
			watchProgress = new List<WatchItem>();
			watchHistoryData = new List<WatchItem>();
			allWatchItems = new List<TreeViewItem>();
			// Both pickers start at today, so the first load shows today's history only.
			DatePickerFrom.SelectedDate = DateTime.Now;
			DatePickerTo.SelectedDate = DateTime.Now;
		}

		private async void WatchHistoryWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Progress.Visibility = Visibility.Visible;
				// The dates are read on the UI thread before Task.Run because WPF controls can't
				// be touched from the worker. Value throws if a picker was cleared, and the catch
				// reports it.
				var from = DatePickerFrom.SelectedDate.Value;
				var to = DatePickerTo.SelectedDate.Value;

				await Task.Run(() =>
				{
					onlinePackages = DB_Helper.getInstance().getOnlinePackages();
					watchProgress = DB_Helper.getInstance().GetWatchProgress();
					watchHistoryData = DB_Helper.getInstance().GetWatchHistory(from, to);
				});

				// The tree is built after the await, back on the UI thread, because TreeViewItem
				// objects are UI elements that must be created on the dispatcher thread.
				foreach (var item in watchProgress)
				{
					CreateTree(item);
				}

				ProgressTree.ItemsSource = null;
				ProgressTree.ItemsSource = watchTree;

				DataGridWatchHistory.ItemsSource = null;
				DataGridWatchHistory.ItemsSource = watchHistoryData;
			}
			catch (Exception exception)
			{
				Utils.LogFile(exception.Message, exception.ToString(), "");
				MessageBox.Show(exception.Message);
			}
			finally
			{
				Progress.Visibility = Visibility.Hidden;
			}
		}
		/// <summary>
		/// Adds one progress row to the tree, creating any folder nodes it needs on the way. A root
		/// folder's Parent is "", and each deeper folder's Parent is "/" followed by its ancestors
		/// joined with "/". Every folder on the path gets the row's seconds and counts added. The
		/// leaf is appended to the deepest folder, and each changed child list is re-sorted with
		/// CustomComparer.
		/// </summary>
		private void CreateTree(WatchItem item)
		{
			// Splits the stored path on backslashes and drops the first segment, then the next
			// line drops the last segment (the file name), leaving only the folder chain. Example:
			// "X\Course\Week1\a.eub" gives ["Course", "Week1"]. A path with fewer than three
			// segments leaves the list empty, and First() then throws.
			var foldersOnly = item.Item.Split('\\').Skip(1).ToList();
			foldersOnly = foldersOnly.Take(foldersOnly.Count - 1).ToList();
			if (foldersOnly.First().StartsWith("."))
			{
				return;
			}

			// The flag comes from the top folder only and is then copied onto every folder the row
			// is added to. A folder therefore shows the flag of the last row added under it.
			if (onlinePackages.FirstOrDefault(x => x.package_name == foldersOnly[0]) != null)
			{
				item.IsOnlinePackage = true;
			}
			// Only root nodes are searched here, matched by name with an empty Parent.
			var existingParent = watchTree.FirstOrDefault(x => ((WatchItem)x.Header).Item == foldersOnly.First() && ((WatchItem)x.Header).Parent == "");
			if (existingParent == null)
			{
				existingParent = new TreeViewItem
				{
					Header = new WatchItem { Item = foldersOnly.First(), Parent = "" },
					ItemsSource = new List<TreeViewItem>()
				};
				watchTree.Add(existingParent);
				allWatchItems.Add(existingParent);
				watchTree = watchTree.OrderBy(x => ((WatchItem)x.Header).Item.ToString(), new CustomComparer()).ToList();
			}
			if (existingParent.Header is WatchItem parent)
			{
				parent.WatchedTimeInSec += item.WatchedTimeInSec;
				parent.TotalTimeInSec += item.TotalTimeInSec;
				parent.TotalCount++;
				parent.MediaType = "Folder";
				// A stored ReviewCount is -1 until the item is first watched to its end, so the
				// increment turns it into the number of full watches that the tests below read.
				item.ReviewCount++;
				parent.ReviewCount += item.ReviewCount;
				parent.ProgressMax ++;
				parent.IsOnlinePackage = item.IsOnlinePackage;
				if (item.ReviewCount > 0)
				{
					parent.WatchCount++;
					parent.CompleteWatchCount++;
					parent.ProgressValue++;
					// A fully watched item counts its whole length as watched in the folder's sum.
					parent.WatchedTimeInSec += item.TotalTimeInSec - item.WatchedTimeInSec;
					item.WatchedTimeInSec = item.TotalTimeInSec;
				}
				else
				{
					// Example: 30 of 1000 seconds is 0.03, which counts as watched but not
					// complete, while 985 of 1000 is 0.985 and counts as both. A zero total gives
					// NaN or infinity in double division rather than an exception, and the
					// TotalTimeInSec > 0 tests keep those out.
					var percentage = (double)item.WatchedTimeInSec / (double)item.TotalTimeInSec;
					if (item.TotalTimeInSec > 0 && percentage >= 0.02)
					{
						parent.WatchCount++;
					}

					if (item.TotalTimeInSec > 0 && percentage >= 0.98)
					{
						parent.CompleteWatchCount++;
						parent.ProgressValue++;
					}
				}
			}
			string parentTree = "";
			for (int i = 1; i < foldersOnly.Count; i++)
			{
				// Looks up the parent folder by its name together with its ancestor path, which
				// was built in earlier iterations; parentTree must still hold the path above
				// foldersOnly[i - 1] here, so parentTree is extended only after this lookup.
				var previousFolder = allWatchItems.First(x => ((WatchItem)x.Header).Item == foldersOnly[i - 1] && ((WatchItem)x.Header).Parent == parentTree);
				// The child list is copied, extended and then replaced by a new sorted list. The
				// TreeViewItem objects themselves are kept, so references held in allWatchItems
				// stay valid.
				var children = ((List<TreeViewItem>)previousFolder.ItemsSource).ToList();
				var child = children.FirstOrDefault(x => ((WatchItem)x.Header).Item == foldersOnly[i]);
				// Trace for folders ["Course", "Week1", "Day2"]: when i is 1, the parent is
				// "Course" with Parent "" and parentTree becomes "/Course". When i is 2, the
				// parent is "Week1" with Parent "/Course" and parentTree becomes "/Course/Week1".
				parentTree += "/" + foldersOnly[i - 1];
				if (child == null)
				{
					child = new TreeViewItem
					{
						Header = new WatchItem { Item = foldersOnly[i], Parent = parentTree },
						ItemsSource = new List<TreeViewItem>()
					};
					children.Add(child);
					previousFolder.ItemsSource = null;
					previousFolder.ItemsSource = children.OrderBy(x => ((WatchItem)x.Header).Item.ToString(), new CustomComparer()).ToList();
					allWatchItems.Add(child);
				}

				// Sub-folders receive the same sums and counts as the root. The row's ReviewCount
				// here is the value already raised above.
				if (child.Header is WatchItem subObject)
				{
					subObject.WatchedTimeInSec += item.WatchedTimeInSec;
					subObject.TotalTimeInSec += item.TotalTimeInSec;
					subObject.TotalCount++;
					subObject.MediaType = "Folder";
					subObject.ReviewCount += item.ReviewCount;
					subObject.ProgressMax++;
					subObject.IsOnlinePackage = item.IsOnlinePackage;
					if (item.ReviewCount > 0)
					{
						subObject.WatchCount++;
						subObject.CompleteWatchCount++;
						subObject.ProgressValue++;
					}
					else
					{
						var percentage = (double)item.WatchedTimeInSec / (double)item.TotalTimeInSec;
						if (subObject.TotalTimeInSec > 0 && percentage >= 0.02)
						{
							subObject.WatchCount++;
						}

						if (subObject.TotalTimeInSec > 0 && percentage >= 0.98)
						{
							subObject.CompleteWatchCount++;
							subObject.ProgressValue++;
						}
					}
				}
			}

			// The deepest folder is found with the final parentTree. With a single folder the loop
			// never runs, parentTree stays "", and the root itself is used.
			var lastFolder = allWatchItems.First(x => ((WatchItem)x.Header).Item == foldersOnly.Last() && ((WatchItem)x.Header).Parent == parentTree);
			WatchItem lastItem = new WatchItem
			{
				Item = item.Item.Split('\\').Last(),
				WatchedTimeInSec = item.WatchedTimeInSec,
				TotalTimeInSec = item.TotalTimeInSec,
				Parent = parentTree + "/" + foldersOnly.Last(),
				ReviewCount = item.ReviewCount,
				IsOnlinePackage = item.IsOnlinePackage
			};

			// A fully watched file shows a full one-step bar. Any other file's bar runs in
			// seconds, from WatchedTimeInSec up to TotalTimeInSec.
			if (lastItem.ReviewCount > 0)
			{
				lastItem.ProgressMax = 1;
				lastItem.ProgressValue = lastItem.ProgressMax;
				lastItem.WatchedTimeInSec = item.TotalTimeInSec;
				lastItem.TotalTimeInSec = item.TotalTimeInSec;
			}
			else
			{
				if (lastItem.TotalTimeInSec <= 0)
				{
					// A file with no length shows an empty bar, 0 of 1, instead of a zero maximum.
					lastItem.ProgressMax = 1;
					lastItem.ProgressValue = 0;
				}
				else
				{
					lastItem.ProgressMax = lastItem.TotalTimeInSec;
					lastItem.ProgressValue = lastItem.WatchedTimeInSec;
				}
			}

			// The text after the last dot picks the media type and is dropped from the label. For
			// example, "Intro.v2.eub" becomes "Intro.v2" with type Video. A name without a dot
			// gets an empty label, and the whole name is then passed as the extension.
			var name = lastItem.Item.Split('.');
			lastItem.Item = string.Join(".", name.Take(name.Length - 1));
			lastItem.MediaType = GetMediaType(name.Last());
			var subItems = ((List<TreeViewItem>)lastFolder.ItemsSource).ToList();
			subItems.Add(new TreeViewItem() { Header = lastItem });
			lastFolder.ItemsSource = null;
			lastFolder.ItemsSource = subItems.OrderBy(x => ((WatchItem)x.Header).Item, new CustomComparer()).ToList();
		}
		/// <summary>
		/// Matching is exact and case-sensitive, so "EUB" or any unknown extension is reported as
		/// Audio.
		/// </summary>
		string GetMediaType(string ext)
		{
			if (ext == "eub")
			{
				return "Video";
			}
			else if (ext == "epd")
			{
				return "Pdf";
			}
			else
			{
				return "Audio";
			}
		}

		private void DataGridWatchHistory_OnLoadingRow(object sender, DataGridRowEventArgs e)
		{
			// Row headers show a 1-based row number.
			e.Row.Header = e.Row.GetIndex() + 1;
		}

		/// <summary>
		/// Only the grid is reloaded for the new dates; the progress tree keeps what was built at
		/// load.
		/// </summary>
		private async void GetSearchHistory_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Progress.Visibility = Visibility.Visible;
				var from = DatePickerFrom.SelectedDate.Value;
				var to = DatePickerTo.SelectedDate.Value;

				await Task.Run(() => watchHistoryData = DB_Helper.getInstance().GetWatchHistory(from, to));

				DataGridWatchHistory.ItemsSource = null;
				DataGridWatchHistory.ItemsSource = watchHistoryData;
			}
			catch (Exception exception)
			{
				Utils.LogFile(exception.Message, exception.ToString(), "");
				MessageBox.Show(exception.Message);
			}
			finally
			{
				Progress.Visibility = Visibility.Hidden;
			}
		}

		private void ExportPDF_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Progress.Visibility = Visibility.Visible;
				var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
				folderDialog.RootFolder = Environment.SpecialFolder.Desktop;
				if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// The file name is fixed, so exporting again to the same folder writes over
					// the earlier WatchHistory.pdf.
					ExportToPdf(DataGridWatchHistory, System.IO.Path.Combine(folderDialog.SelectedPath, "WatchHistory.pdf"));
					MessageBox.Show("Watch History is successfully exported to PDF.", "Export Successful", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			catch (Exception exception)
			{
				Utils.LogFile(exception.Message, exception.ToString(), "");
				MessageBox.Show(exception.Message);
			}
			finally
			{
				Progress.Visibility = Visibility.Hidden;
			}
		}
		private void ExportToPdf(DataGrid dataGrid, string fileName)
		{
			PdfWriter writer = new PdfWriter(fileName);
			PdfDocument pdfDocument = new PdfDocument(writer);
			Document document = new Document(pdfDocument, PageSize.A4.Rotate());
			try
			{
				// The border is drawn only on this first page, inset by one point inside the
				// page's effective area.
				PdfCanvas canvas = new PdfCanvas(pdfDocument.AddNewPage());
				Rectangle pageRect = document.GetPageEffectiveArea(PageSize.A4.Rotate());
				canvas.SetLineWidth(1f);
				canvas.Rectangle(pageRect.GetLeft() + 1, pageRect.GetBottom() + 1, pageRect.GetWidth() - 1, pageRect.GetHeight() - 1);
				canvas.Stroke();

				Paragraph title = new Paragraph("WATCH HISTORY")
					.SetFont(iText.Kernel.Font.PdfFontFactory.CreateFont("Helvetica-Bold"))
					.SetFontSize(20)
					.SetMarginTop(20)
					.SetTextAlignment(iText.Layout.Properties.TextAlignment.CENTER)
					.SetUnderline();

				// Add paragraph to document
				document.Add(title);

				Paragraph datePeriod = new Paragraph($"Date: {DatePickerFrom.SelectedDate.Value:dd/MM/yyyy} - {DatePickerTo.SelectedDate.Value:dd/MM/yyyy}")
					.SetFont(iText.Kernel.Font.PdfFontFactory.CreateFont("Helvetica"))
					.SetFontSize(9)
					.SetTextAlignment(iText.Layout.Properties.TextAlignment.CENTER);

				// Add paragraph to document
				document.Add(datePeriod);

				// Create a table to hold the data
				Table table = new Table(UnitValue.CreatePercentArray(dataGrid.Columns.Count));

				// The column at display position 0 asks for 60 percent of the width and every
				// other column for 10 percent. Header cells are added as ordinary cells, forming
				// the first row.
				foreach (var columns in dataGrid.Columns)
				{
					if (columns.DisplayIndex == 0)
					{
						table.AddCell(new Cell().SetWidth(new UnitValue(UnitValue.CreatePercentValue(60))).Add(new Paragraph(columns.Header.ToString())
						.SetFont(iText.Kernel.Font.PdfFontFactory.CreateFont("Helvetica-Bold"))
						.SetFontSize(8))
						.SetBackgroundColor(new iText.Kernel.Colors.DeviceRgb(240, 240, 240)));
					}
					else
					{
						table.AddCell(new Cell().SetWidth(new UnitValue(UnitValue.CreatePercentValue(10))).Add(new Paragraph(columns.Header.ToString())
							.SetFont(iText.Kernel.Font.PdfFontFactory.CreateFont("Helvetica-Bold"))
							.SetFontSize(8))
							.SetBackgroundColor(new iText.Kernel.Colors.DeviceRgb(240, 240, 240)));
					}
				}

				table.UseAllAvailableWidth();

				// Add data rows
				foreach (var item in dataGrid.Items)
				{
					// Rows follow dataGrid.Items, so any sorting the user applied in the grid
					// carries into the PDF. Only text columns with a non-empty SortMemberPath
					// produce a data cell.
					foreach (var column in dataGrid.Columns)
					{
						if (column is DataGridTextColumn dataGridTextColumn)
						{
							var bindingPath = dataGridTextColumn.SortMemberPath;
							if (!string.IsNullOrEmpty(bindingPath))
							{
								// Formatting is chosen by header text. Headers containing "Start
								// Time" or "End Time" get 12-hour clock times such as "02:05:09
								// PM", "Date" gets dd-MM-yyyy, and any other header gets the
								// value's plain text.
								if (column.Header.ToString().Contains("Start Time") || column.Header.ToString().Contains("End Time"))
								{
									// Convert.ToDateTime turns a null value into
									// DateTime.MinValue, so a missing property prints as 12:00:00
									// AM.
									DateTime joinDate = Convert.ToDateTime(GetPropertyValue(item, bindingPath));
									table.AddCell(new Cell().Add(new Paragraph($"{joinDate.ToString("hh:mm:ss tt")}")
										.SetFontSize(8)));
								}
								else if (column.Header.ToString() == "Duration")
								{
									// A TimeSpan prints in its default form, for example
									// "00:05:30".
									table.AddCell(new Cell().Add(new Paragraph($"{Convert.ToString(GetPropertyValue(item, bindingPath))}")
										.SetFontSize(8)));
								}
								else if (column.Header.ToString() == "Date")
								{
									DateTime joinDate = Convert.ToDateTime(GetPropertyValue(item, bindingPath));
									table.AddCell(new Cell().Add(new Paragraph($"{joinDate.ToString("dd-MM-yyyy")}")
										.SetFontSize(8)));
								}
								else
								{
									table.AddCell(new Cell().Add(new Paragraph($"{GetPropertyValue(item, bindingPath)?.ToString()}")
										.SetFontSize(8)));
								}
							}
						}
					}
				}

				// Set table properties
				table.SetHorizontalAlignment(iText.Layout.Properties.HorizontalAlignment.CENTER);
				table.SetMarginTop(20);  // Add space before the table
				// Keep-together asks iText to start the table on a new page rather than split it
				// when it fits on one.
				table.SetKeepTogether(true);  // Ensure the table stays together on the same page
				table.SetSkipFirstHeader(true);  // Skip header on first page only
				table.SetSkipLastFooter(true);  // Skip footer on last page only
				table.SetPadding(5);  // Add padding to the table

				// Add the table to the document
				document.Add(table);

				// Close the document
				document.Close();
				pdfDocument.Close();
				writer.Dispose();
			}
			catch (Exception)
			{
				// The close order here differs from the success path: document.Close runs last,
				// after the pdfDocument and writer are already closed. The caller logs and shows
				// the error instead of its success message.
				pdfDocument.Close();
				writer.Dispose();
				document.Close();
				throw;
			}
		}
		/// <summary>
		/// Looks up a public property by its exact name through reflection. A dotted path such as
		/// "A.B" finds no property and yields null, as does an empty name.
		/// </summary>
		private object GetPropertyValue(object item, string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
				return null;

			var prop = item.GetType().GetProperty(propertyName);
			if (prop == null)
				return null;

			return prop.GetValue(item, null);
		}
	}

	/// <summary>
	/// Orders names that start with digits by the numeric value of those digits, so "2 Intro" comes
	/// before "10 Basics", unlike ordinal order. Such names also come before every name that
	/// doesn't start with a digit. All other names compare ordinally, ignoring case.
	/// </summary>
	internal class CustomComparer : IComparer<string>
	{
		public int Compare(string x, string y)
		{
			var xNumeric = GetNumericPart(x);
			var yNumeric = GetNumericPart(y);

			if (xNumeric.isNumeric)
			{
				if (yNumeric.isNumeric)
				{
					// Only the leading number is compared, so "1a" and "1b" compare equal and keep
					// no guaranteed order between them.
					return xNumeric.numericValue.CompareTo(yNumeric.numericValue);
				}
				else
				{
					return -1; // Numeric parts come before non-numeric
				}
			}
			else
			{
				if (yNumeric.isNumeric)
				{
					return 1; // Non-numeric parts come after numeric
				}
				else
				{
					return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
				}
			}
		}

		private (bool isNumeric, int numericValue) GetNumericPart(string input)
		{
			// An empty string throws here on input[0]. More than ten leading digits overflow
			// Convert.ToInt32, and char.IsDigit also accepts non-ASCII digits, which
			// Convert.ToInt32 may reject.
			if (char.IsDigit(input[0]))  // If the first character is a digit
			{
				// Find the index of the first non-digit character (or end of string)
				int endOfDigits = 1;
				while (endOfDigits < input.Length && char.IsDigit(input[endOfDigits]))
				{
					endOfDigits++;
				}

				// Extract the numeric part
				string numericPart = input.Substring(0, endOfDigits);

				// Convert the numeric part to an integer and return it
				return (true, Convert.ToInt32(numericPart));
			}

			return (false, 0); // If no numeric part is found
		}
	}

	/// <summary>
	/// One shape serves three roles: a folder node holding sums and counts, a leaf file, and a
	/// history grid row using StartTime, EndTime, Date and Duration.
	/// </summary>
	public class WatchItem
	{
		public string Item { get; set; }
		public int TotalTimeInSec { get; set; }
		public int WatchedTimeInSec { get; set; }
		public int TotalCount { get; set; }
		public int WatchCount { get; set; }
		public int CompleteWatchCount { get; set; }
		public int ReviewCount { get; set; }
		public string Parent { get; set; }
		public string MediaType { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public DateTime Date { get; set; }
		public TimeSpan Duration { get; set; }
		/// <summary>
		/// For folders, ProgressMax counts the files added and ProgressValue counts the completed
		/// ones. For leaves, both are in seconds unless the file was fully watched or has no
		/// length, in which case the maximum is 1.
		/// </summary>
		public int ProgressMax { get; set; }
		public int ProgressValue { get; set; }
		public bool IsOnlinePackage { get; set; }
	}
}
