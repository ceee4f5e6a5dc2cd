/*
 * Looks up ICD-10 rows from the context's Icd10s set: favourites, a single code, or text searches
 * that can leave out favourites. Both search methods normalise the filter the same way before
 * matching titles, so accent and case differences in Greek input do not stop a match. A filter
 * containing "|" in searchAllNotFavourites switches from a query-side match to a regular
 * expression run in memory against each code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;
using System.Globalization;
using System.Text.RegularExpressions;

namespace eDoctor.Repositories
{
    public class Icd10Repository : BaseRepository<Icd10>
    {
        /// <summary>
        /// Kept so the methods below can query Icd10s directly.
        /// </summary>
        IDataContext _context;

        public Icd10Repository(IDataContext context)
            : base(context.Icd10s)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        /// <summary>
        /// Returns only rows whose IsFavourite is true, sorted by Title from Z to A.
        /// </summary>
        public IList<Icd10> getFavourites()
        {
            return _context.Icd10s.Where(i => i.IsFavourite == true).OrderByDescending(i => i.Title).ToList();
        }

        /// <summary>
        /// Exact match on Code; returns null when no row has that code.
        /// </summary>
        public Icd10 getByCode(string strCode)
        {
            return _context.Icd10s.Where(i => i.Code == strCode).FirstOrDefault();
        }

        public IList<Icd10> searchAllNotFavourites(string filter)
        {
            // Replaces accented Greek vowels with unaccented lowercase ones, then uppercases and
            // trims. For example, "Άσθμα" becomes "ασθμα" and then "ΑΣΘΜΑ". Only title matching
            // uses this form; code matching uses the raw filter.
            string filterStr = filter.Replace('Ά', 'α').Replace('Έ', 'ε').Replace('Ή', 'η').Replace('Ί', 'ι').Replace('Ό', 'ο').Replace('Ύ', 'υ').Replace('Ώ', 'ω').Replace('ά', 'α').Replace('έ', 'ε').Replace('ή', 'η').Replace('ί', 'ι').Replace('ό', 'ο').Replace('ύ', 'υ').Replace('ώ', 'ω').ToUpper(CultureInfo.InvariantCulture).Trim();
            // The "|" test is made on the raw filter, so this branch treats the whole filter as a
            // regular expression.
            if (filter.Contains("|"))
            {
                IList<Icd10> result = new List<Icd10>();

                // Loads every row whose IsFavourite is not true, then tests each code in memory,
                // case-insensitively.
                foreach (Icd10 line in _context.Icd10s.Where(i => i.IsFavourite != true).ToList())
                {
                    Regex regexObj = new Regex(filter, RegexOptions.IgnoreCase);
                    if (regexObj.IsMatch(line.Code))
                    {
                        result.Add(line);
                    }
                }
                return result;
            }
            else
            {
                // Wraps the raw filter in % for Code and the normalised filter for SearchTitle. A
                // row is kept if either field passes Like.
                return _context.Icd10s.Where(i => i.IsFavourite != true && (i.Code.Like("%" + filter + "%") == true || i.SearchTitle.Like("%" + filterStr + "%") == true)).ToList();
            }
        }

        public IList<Icd10> searchAll(string filter)
        {
            string filterStr = filter.Replace('Ά', 'α').Replace('Έ', 'ε').Replace('Ή', 'η').Replace('Ί', 'ι').Replace('Ό', 'ο').Replace('Ύ', 'υ').Replace('Ώ', 'ω').Replace('ά', 'α').Replace('έ', 'ε').Replace('ή', 'η').Replace('ί', 'ι').Replace('ό', 'ο').Replace('ύ', 'υ').Replace('ώ', 'ω').ToUpper(CultureInfo.InvariantCulture).Trim();
            // Same matching as the non-regex branch above, but favourites are included.
            return _context.Icd10s.Where(i => (i.Code.Like("%" + filter + "%") == true || i.SearchTitle.Like("%" + filterStr + "%") == true)).ToList();
        }


    }
}
