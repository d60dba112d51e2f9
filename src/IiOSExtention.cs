namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Contract for screen add-ons registered through RegisterExtention; it is a view controller
    /// extension, so the same controller type extends the screen with it.
    /// </summary>
    public interface IiOSExtention : IViewControllerExtention
    {
    }
}
