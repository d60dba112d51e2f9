using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS.Tests;

// Page view models and their controllers, found by name as an app's are.
public class FirstPageVM : ExtendedPageVM
{
    public readonly List<string> Calls = new();
    public IPageVMBundle Passed, Returned;
    public bool VetoBack;
    public FirstPageVM() { Title.DisplayText = "First"; }
    public override void PassArguments(IPageVMBundle bundle) { Passed = bundle; Calls.Add("pass"); }
    public override void ReturnArguments(IPageVMBundle bundle) { Returned = bundle; Calls.Add("return"); }
    public override void OnResume() => Calls.Add("resume");
    public override void OnPause() => Calls.Add("pause");
    public override bool HandleBackPressed() => VetoBack;
}

public class SecondPageVM : FirstPageVM
{
    public SecondPageVM() { Title.DisplayText = "Second"; }
}

[View] public class FirstViewController : UIViewController { }
[View] public class SecondViewController : UIViewController { }
