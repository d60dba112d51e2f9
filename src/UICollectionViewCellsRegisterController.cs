/*
 * Registers the app's collection view cells on every collection view this controller binds. The
 * first bind scans the main bundle's nib files and the item view types, and caches (nib or type,
 * reuse id) pairs in static lists. Every later bind replays those lists through RegisterNibForCell
 * and RegisterClassForCell, so all collection views get the same registrations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    [RunsBeforeAll]
    public class UICollectionViewCellsRegisterController : BindingController<UIKit.UICollectionView, Object>
    {
        /// <summary>
        /// These lists and the flag are static, so the scan result is shared by all instances.
        /// </summary>
        private static List<Tuple<UIKit.UINib, string>> _nibs = new List<Tuple<UIKit.UINib, string>>();
        private static List<Tuple<Type, string>> _types = new List<Tuple<Type, string>>();
        private static bool _loaded = false;

        protected override void Bind()
        {
            // Bundle scanning runs once per process; every later collection view only replays the
            // cached lists.
            if (!_loaded)
            {
                Load();

                _loaded = true;
            }

            // Nibs are registered before types. In UIKit, a class registered later for the same
            // reuse id replaces the nib registered under that id.
            for (int i = 0; i < _nibs.Count; i++)
            {
                var pair = _nibs[i];
                View.RegisterNibForCell(pair.Item1, pair.Item2);
            }

            for (int i = 0; i < _types.Count; i++)
            {
                var pair = _types[i];
                View.RegisterClassForCell(pair.Item1, pair.Item2);
            }
        }

        private static void Load()
        {
            // Load builds fresh lists rather than appending to the old ones.
            _nibs = new List<Tuple<UIKit.UINib, string>>();
            _types = new List<Tuple<Type, string>>();

            foreach (var path in Foundation.NSBundle.MainBundle.PathsForResources(".nib"))
            {
                var name = Path.GetFileNameWithoutExtension(path);

                if (name.StartsWith("CollectionViewCell_", StringComparison.OrdinalIgnoreCase))
                {
                    // Strips the 19-character "CollectionViewCell_" prefix, so
                    // "CollectionViewCell_Order.nib" registers under reuse id "Order".
                    var key = name.Substring(19);
                    // A null bundle makes UINib.FromName look in the main bundle, which is the
                    // same bundle the paths came from.
                    _nibs.Add(Tuple.Create(UIKit.UINib.FromName(name, null), key));
                }
            }

            // ItemViewTypes is read once here, so item view types that appear after the first bind
            // are never registered.
            var types = PageHelper.ItemViewTypes;
            foreach (var type in types)
            {
                var name = type.Name;
                if (name.EndsWith("CollectionViewCell", StringComparison.OrdinalIgnoreCase))
                {
                    // A type named "OrderCollectionViewCell" registers as "Order"; the suffix
                    // test ignores case.
                    _types.Add(Tuple.Create(type, name.CutWhenEndsWith("CollectionViewCell")));
                }
            }
        }
    }
}
