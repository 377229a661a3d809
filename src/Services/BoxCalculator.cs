/*
 * Picks the smallest of three fixed boxes that can hold all items stacked on top of each other.
 * CalculateBoxes asks GetSuitableBoxForAll, which tests each box in list order. CanItemsFitInBox
 * tries every orientation combination that GetPermutations produces. The result is the box name,
 * or a fallback text when nothing fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nop.Plugin.Shipping.BoxNow.Services
{
    public class Box
    {
        public string Name { get; set; }
        public decimal Height { get; set; }
        public decimal Width { get; set; }
        public decimal Length { get; set; }

        public Box(string name, decimal height, decimal width, decimal length)
        {
            Name = name;
            Height = height;
            Width = width;
            Length = length;
        }
    }

    public class BoxItem
    {
        public string Name { get; set; }
        public decimal Height { get; set; }
        public decimal Width { get; set; }
        public decimal Length { get; set; }

        public BoxItem(string name, decimal height, decimal width, decimal length)
        {
            Name = name;
            Height = height;
            Width = width;
            Length = length;
        }
    }



    public static class BoxCalculator
    {
        /// <summary>
        /// All three boxes share a 45 by 60 footprint and differ only in height (8, 17, 36). Listed
        /// smallest first, so the first fit is the smallest fit.
        /// </summary>
        static List<Box> boxes = new List<Box>
        {
            new Box("Μικρό", 8, 45, 60),
            new Box("Μεσαίο", 17, 45, 60),
            new Box("Μεγάλο", 36, 45, 60)
        };

        public static string CalculateBoxes(List<BoxItem> items)
        {



            string boxName = GetSuitableBoxForAll(items);

            Console.WriteLine("Όλα τα αντικείμενα πρέπει να τοποθετηθούν στο " + boxName + " κουτί.");
            return boxName;
        }

        private static string GetSuitableBoxForAll(List<BoxItem> items)
        {


            foreach (var currentBox in boxes)
            {
                if (CanItemsFitInBox(items, currentBox))
                {
                    return currentBox.Name;
                }
            }
            // Also returned for an empty item list, because GetPermutations yields nothing and no
            // box passes.
            return "κανένα διαθέσιμο κουτί";



        }

        /// <summary>
        /// Items are stacked by height, so heights add up while width and length need only fit the
        /// largest item. For example, two items of 5×30×40 stack to height 10. That fails the
        /// 8-high box but fits the 17-high one.
        /// </summary>
        private static bool CanItemsFitInBox(List<BoxItem> items, Box box)
        {
            // Παράγει όλους τους πιθανούς συνδυασμούς προσανατολισμού των αντικειμένων
            foreach (var permutation in GetPermutations(items))
            {
                var totalHeight = permutation.Sum(item => item.Height);
                var maxWidth = permutation.Max(item => item.Width);
                var maxLength = permutation.Max(item => item.Length);

                if (totalHeight <= box.Height && maxWidth <= box.Width && maxLength <= box.Length)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Yields one list per way of turning the items, each list holding one orientation of every
        /// item, so the caller can stack them.
        /// </summary>
        private static IEnumerable<List<BoxItem>> GetPermutations(List<BoxItem> items)
        {
            if (items.Count == 0)
                yield break;

            var item = items[0];
            // Six orientations cover every way of assigning the three dimensions to height, width
            // and length.
            var orientations = new List<BoxItem>
            {
                new BoxItem(item.Name, item.Height, item.Width, item.Length),
                new BoxItem(item.Name, item.Height, item.Length, item.Width),
                new BoxItem(item.Name, item.Width, item.Height, item.Length),
                new BoxItem(item.Name, item.Width, item.Length, item.Height),
                new BoxItem(item.Name, item.Length, item.Height, item.Width),
                new BoxItem(item.Name, item.Length, item.Width, item.Height)
            };
            foreach (var orientation in orientations)
            {
                if (items.Count == 1)
                {
                    yield return new List<BoxItem> { orientation };
                    continue;
                }
                // The number of lists grows as 6 to the power of the item count: 3 items give 216
                // lists.
                foreach (var rest in GetPermutations(items.GetRange(1, items.Count - 1)))
                {
                    // Inserting at the front is safe here because each nested call builds fresh
                    // lists for every outer orientation.
                    rest.Insert(0, orientation);
                    yield return rest;
                }
            }
        }


    }
}
