/*
 * CodeName keeps a code, a name and a description, and builds a dash-joined display text from
 * whichever of them are filled. DordefenBand reads its description as a slash-separated list,
 * splits it into Bands when built with a description, compares two band sets without regard to
 * order, and joins them back in sorted order. BandsMatch and BandList sort Bands in place, so
 * calling them changes the stored order of the lists they touch.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AldaNia.Model
{
    public class CodeName
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Longest form that has content wins: code "A", name "B", empty description gives "A-B". A
        /// description with an empty name still takes the first branch, giving "A--C".
        /// </summary>
        public string DisplayString
        {
            get
            {
                if (!String.IsNullOrEmpty(Description))
                    return Code + "-" + Name + "-" + Description;
                if (!String.IsNullOrEmpty(Name))
                    return Code + "-" + Name;
                // A null Code returns an empty string here; in the branches above, a null part
                // concatenates as empty.
                return Code ?? "";
            }
        }
        public CodeName()
        {
            Code = String.Empty;
            Name = String.Empty;
            Description = String.Empty;
        }
        public CodeName(string code, string name)
        {
            Code = code;
            Name = name;
            Description = String.Empty;
        }
        public CodeName(string code, string name, string description)
        {
            Code = code;
            Name = name;
            Description = description;
        }
    }
    public class DordefenBand: CodeName
    {
        public List<string> Bands { get; set; }
        /// <summary>
        /// Leaves Bands empty; Description is not parsed until GetBands is called.
        /// </summary>
        public DordefenBand(): base()
        {
            Bands = new List<string>();
        }
        public DordefenBand(string code, string name, string description) : 
            base(code, name, description)
        {
            Bands = new List<string>();
            GetBands();
        }
        /// <summary>
        /// Rebuilds Bands from Description on each call, so earlier edits to Bands are lost:
        /// "B3/B1" gives ["B3","B1"].
        /// </summary>
        public List<string> GetBands()
        {
            Bands.Clear();
            var parts = Description.Split('/');
            foreach (var part in parts)
            {
                Bands.Add(part);
            }
            return Bands;
        }
        /// <summary>
        /// Both lists are sorted in place, so the argument's Bands order changes too. Duplicates
        /// count: ["A","A","B"] and ["A","B","B"] have equal counts but differ at index 1 after
        /// sorting.
        /// </summary>
        public bool BandsMatch(DordefenBand band)
        {
            if (Bands.Count != band.Bands.Count)
                return false;
            Bands.Sort();
            band.Bands.Sort();
            var index = 0;
            foreach (var item in Bands)
            {
                if (item != band.Bands[index])
                {
                    return false;
                }
                index = index + 1;
            }
            return true;
        }
        /// <summary>
        /// Bands ["B3","B1"] becomes "B1/B3"; the counter keeps the slash off the last item.
        /// </summary>
        public string BandList()
        {
            Bands.Sort();
            StringBuilder bandString = new StringBuilder();
            int index = 0;
            foreach (var item in Bands)
            {
                bandString.Append(item);
                index = index + 1;
                if (index != Bands.Count)
                {
                    bandString.Append("/");
                }
            }
            return bandString.ToString();
        }
    }
}
