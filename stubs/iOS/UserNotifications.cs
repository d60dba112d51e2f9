// Stand-in for iOS's UserNotifications: the response that opened the app from a notification.
namespace UserNotifications;

public class UNNotificationResponse : Foundation.NSObject
{
    public string ActionIdentifier { get; init; }
}
