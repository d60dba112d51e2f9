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

public class NameFrame : Frame
{
    public TextFrame Name { get; } = new();
}

public class FormPageVM : FirstPageVM
{
    public NameFrame Form { get; } = new();
}

// Built as a nib would be: its views carry BindFrame runtime attributes when the view loads.
[View]
public class FormViewController : UIViewController
{
    public readonly UILabel TitleLabel = new();
    public readonly UITextField NameField = new();
    public readonly UIButton BarButtonView = new();

    public override void LoadView()
    {
        View = new UIView(new CoreGraphics.CGRect(0, 0, 390, 844));
        Runtime(TitleLabel, "Title");
        Runtime(NameField, "Form.Name");
        Runtime(BarButtonView, "Form");
        View.AddSubview(TitleLabel);
        View.AddSubview(NameField);
        NavigationItem.RightBarButtonItems = [new UIBarButtonItem(BarButtonView)];
    }

    public static void Runtime(Foundation.NSObject view, string frameName)
        => view.SetValueForKey(new Foundation.NSString(frameName), new Foundation.NSString("BindFrame"));
}

public class AddedView : UIView { }

public class TabsPageVM : FirstPageVM { }
[View] public class TabsViewController : UITabBarController { }
