using SolmeTix.Extended.Core;
using UIKit;

namespace SolmeTix.Extended.iOS.Tests;

// Page view models and their controllers, found by name as an app's are.
public class RecordingPageVM : ExtendedPageVM
{
    public readonly List<string> Calls = new();
    public IPageVMBundle Passed, Returned;
    public bool VetoBack;
    public RecordingPageVM() { Title.DisplayText = GetType().Name.Replace("PageVM", ""); }
    public override void PassArguments(IPageVMBundle bundle) { Passed = bundle; Calls.Add("pass"); }
    public override void ReturnArguments(IPageVMBundle bundle) { Returned = bundle; Calls.Add("return"); }
    public override void OnResume() => Calls.Add("resume");
    public override void OnPause() => Calls.Add("pause");
    public override bool HandleBackPressed() => VetoBack;
}

public class FirstPageVM : RecordingPageVM { }
public class SecondPageVM : RecordingPageVM { }

[View] public class FirstViewController : UIViewController { }
[View] public class SecondViewController : UIViewController { }

public class NameFrame : Frame
{
    public TextFrame Name { get; } = new();
}

public class FormPageVM : RecordingPageVM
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

public class TabsPageVM : RecordingPageVM { }
[View] public class TabsViewController : UITabBarController { }

public class ThirdPageVM : RecordingPageVM { }
[View] public class ThirdViewController : UIViewController { }

public class DialogPageVM : RecordingPageVM { }
[View]
public class DialogViewController : UIViewController
{
    public DialogViewController()
    {
        PreferredContentSize = new CoreGraphics.CGSize(200, 100);
        this.SetAssociatedObject(AssociatingKeys.PopoverInsets, Foundation.NSValue.FromUIEdgeInsets(new UIEdgeInsets(1, 2, 3, 4)));
        this.SetAssociatedObject(AssociatingKeys.PopoverRadius, new Foundation.NSNumber(12));
    }
}

public class StoryPageVM : RecordingPageVM { }
public class StoryController : UIViewController { }
public class TestNavigationBar : UINavigationBar { }
[ItemView] public class PlainCell : UIView { }
[View] public class BadgeBadge : UIView { }
[HeaderView] public class TotalHeaderView : UIView { }
public class SumFooter : UIView { }
