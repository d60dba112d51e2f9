using System;
using System.Collections.Generic;
using System.IO;
using SolmeTix.Extended.Core;

namespace SolmeTix.Extended.iOS
{
    /// <summary>
    /// Registers the collection view cells of the bundle: nibs named "CollectionViewCell_X" and
    /// item view classes named "XCollectionViewCell", both under reuse id "X".
    /// </summary>
    [RunsBeforeAll]
    public class UICollectionViewCellsRegisterController : BindingController<UIKit.UICollectionView, Object>
    {
        private const string Prefix = "CollectionViewCell_";
        private const string Suffix = "CollectionViewCell";
        private static List<Tuple<UIKit.UINib, string>> _nibs;
        private static List<Tuple<Type, string>> _types;

        protected override void Bind()
        {
            if (_nibs == null)
            {
                Load();
            }

            foreach (var pair in _nibs)
            {
                View.RegisterNibForCell(pair.Item1, pair.Item2);
            }

            // Classes register after nibs, so a class wins over a nib with the same id.
            foreach (var pair in _types)
            {
                View.RegisterClassForCell(pair.Item1, pair.Item2);
            }
        }

        private static void Load()
        {
            var nibs = new List<Tuple<UIKit.UINib, string>>();
            foreach (var path in Foundation.NSBundle.MainBundle.PathsForResources(".nib"))
            {
                var name = Path.GetFileNameWithoutExtension(path);
                if (name.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
                {
                    nibs.Add(Tuple.Create(UIKit.UINib.FromName(name, null), name.Substring(Prefix.Length)));
                }
            }

            var types = new List<Tuple<Type, string>>();
            foreach (var type in PageHelper.ItemViewTypes)
            {
                if (type.Name.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase))
                {
                    types.Add(Tuple.Create(type, type.Name.CutWhenEndsWith(Suffix)));
                }
            }

            _types = types;
            _nibs = nibs;
        }
    }
}
