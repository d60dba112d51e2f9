/*
 * Turns a prefix, compared case-insensitively, into a page-helper factory call for the given
 * style. Page prefixes give view controllers, cell prefixes give item cells, and header and footer
 * prefixes give those views. Any other prefix is passed on together with the style.
 */
using System;

namespace SolmeTix.Extended.iOS
{
    public class iOSViewFactory : IViewFactory
    {
        public object CreateView(string style, string prefix)
        {
            // A null prefix throws here, because ToLowerInvariant is called on it before any case
            // is matched.
            switch (prefix.ToLowerInvariant())
            {
                case "viewcontroller":
                case "page":
                    {
                        return iOSPageHelper.InstantiatePageViewController(style);
                    }
                case "view":
                case "cell":
                case "tableviewcell":
                case "collectionviewcell":
                    {
                        return iOSPageHelper.InstantiateItemCell(style);
                    }
                case "headerview":
                case "header":
                    {
                        return iOSPageHelper.InstantiateHeaderView(style);
                    }
                case "footerview":
                case "footer":
                    {
                        return iOSPageHelper.InstantiateFooterView(style);
                    }
                default:
                    {
                        // This is the fallback for unknown prefixes, and it passes the prefix in
                        // its original casing.
                        return iOSPageHelper.InstatiateViewWithPrefix(style, prefix);
                    }
            }
        }
    }
}
