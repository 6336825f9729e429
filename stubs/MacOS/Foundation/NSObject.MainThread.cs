// Stand-in: NSObject's main-thread calls on the stand-in's run loop, and the nib owner used as default action target.
namespace Foundation;

public partial class NSObject
{
    // The owner of the nib this object came from: the first stop for actions without a target.
    internal NSObject? NibOwner;

    public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);

    public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
}
