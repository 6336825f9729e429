/*
 * A window controller shows buffered console output as colored, read-only text and shuts the
 * application down when closed. When the nib loads, each stored entry becomes an attributed string
 * whose foreground color follows the entry type, and that string is appended to the text view.
 * Closing hides and disposes the window and this controller, then asks the application controller
 * to exit.
 */
using AppKit;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using Oblatix.ManicTime.Shared.ConsoleWriting;

namespace ManicTime.Client.Tracker.Mac
{
	[Register("ConsoleViewController")]
	public class ConsoleViewController : NSWindowController
	{
		private IApplicationController _applicationController;

		[Outlet]
		private NSScrollView tbOutput { get; set; }

		[Outlet]
		private NSTextView tvOutput { get; set; }

		[Action("OnClose:")]
		private void OnClose(NSObject sender) {
			// The window is hidden before it is disposed. The exit request comes last, after both
			// the window and the controller are released.
			Window.OrderOut(this);
			Window.Dispose();
			Dispose();
			_applicationController.ExitAsync();
		}
		
		private void ReleaseDesignerOutlets ()
		{
			if (tbOutput != null) {
				tbOutput.Dispose ();
				tbOutput = null;
			}
			if (tvOutput != null) {
				tvOutput.Dispose ();
				tvOutput = null;
			}
		}
		
		/// <summary>
		/// This must be set before the nib loads, because AwakeFromNib walks its Entries with no
		/// null check.
		/// </summary>
		public MemoryConsoleWriterOutput ConsoleWriterOutput { get; set; }

		public ConsoleViewController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ConsoleViewController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public ConsoleViewController (IApplicationController applicationController) : base ("ConsoleView")
		{
			_applicationController = applicationController;
			Initialize ();
		}

		void Initialize ()
		{
		}

		public new ConsoleView Window {
			get { return (ConsoleView)base.Window; }
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			tvOutput.RichText = true;

			// Entries are appended in stored order, so the console keeps the sequence they were
			// written in.
			foreach (var memoryConsoleWriterEntry in ConsoleWriterOutput.Entries) {
				tvOutput.TextStorage.Append(EntryToConsoleString(memoryConsoleWriterEntry));
			}

			// Editing is turned off only after all entries are appended, which leaves the text
			// read-only to the user.
			tvOutput.Editable = false;
		}


		private NSMutableAttributedString EntryToConsoleString(MemoryConsoleWriterEntry consoleWriterEntry)
		{
			// For example, an entry "Done" with a NewLine ending becomes "Done" followed by
			// Environment.NewLine. Any other ending adds nothing, so the next entry continues on
			// the same line.
			string entryString = consoleWriterEntry.Entry +
			                     (consoleWriterEntry.LineEnding == ConsoleLineEnding.NewLine
				                     ? Environment.NewLine
				                     : "");
			NSColor consoleStringColor;
			switch (consoleWriterEntry.EntryType)
			{
				case ConsoleWriterEntryType.Warning:
					consoleStringColor = NSColor.Orange;
					break;
				case ConsoleWriterEntryType.Success:
					consoleStringColor = NSColor.Green;
					break;
				case ConsoleWriterEntryType.Error:
					consoleStringColor = NSColor.Red;
					break;
				default:
					// Entry types other than Warning, Success and Error use the system control
					// text color.
					consoleStringColor = NSColor.ControlText;
					break;
			}

			var consoleString = new NSMutableAttributedString(entryString);
			// The color range covers the whole string, including the line ending. The length is
			// counted in UTF-16 units, which is also how NSRange measures an NSString.
			consoleString.AddAttribute(NSStringAttributeKey.ForegroundColor, consoleStringColor, new NSRange(0, entryString.Length));

			return consoleString;
		}
	}
}
