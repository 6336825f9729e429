/*
 * An AppKit window type registered with Objective-C under its class name; both native and nib
 * constructors run an empty Initialize.
 */
using System.CodeDom.Compiler;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace ManicTime.Client.Tracker.Mac
{
	[Register("ConsoleView")]
	public class ConsoleView : NSWindow
	{
		public ConsoleView (NativeHandle handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ConsoleView (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		void Initialize ()
		{
		}
		
		private void ReleaseDesignerOutlets ()
		{
		}
	}
}
