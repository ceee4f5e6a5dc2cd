/*
 * Looks up patients with LINQ to Entities queries that join Patients to PersonalDetails on
 * PersonalDetailsId and filter on a personal field: the search text, the AMKA (exact or by
 * prefix), or the year of birth. Most searches eager-load the personal details, their contact
 * details and the health fund with Include, so callers can read them after the query has run. Each
 * method materialises its results with ToList or FirstOrDefault. The context passed to the
 * constructor is kept and used by every query, which also reach Doctors and Visits.
 */
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.SqlClient;
using System.Linq;
using eDoctor.Model;
using System;

namespace eDoctor.Repositories
{
  
    public class PatientRepository : BaseRepository<Patient>
    {
        /// <summary>
        /// Context kept for every query below; the base class receives only its Patients set.
        /// </summary>
        private IDataContext _context;

        public PatientRepository(IDataContext context)
            : base(context.Patients)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

      

        /// <summary>
        /// Matches a prefix of SearchField, not the whole value, and eager-loads the same related
        /// data as the other searches.
        /// </summary>
        public IList<Patient> SearchPatients(string filter)
        {
            return
                (from p in _context.Patients
                join cd in _context.PersonalDetails on p.PersonalDetailsId equals cd.ID
                where cd.SearchField.StartsWith(filter)
                select p).Include("PersonalDetail")
                .Include("PersonalDetail.ContactDetails").Include("HelathFund").ToList();
        }

        /// <summary>
        /// The include path loads each visit of the patient together with that visit's diagnoses;
        /// an unknown id returns null.
        /// </summary>
        public Patient GetPatientWithVisitsDiagnoses(long id)
        {
            return _context.Patients.Where(x => x.ID.Equals(id))
                .Include("Visits.Diagnoses").FirstOrDefault();
        }

        /// <summary>
        /// Exact match on AMKA; an AMKA that no personal record holds gives an empty list.
        /// </summary>
        public IList<Patient> SearchPatientsByAMKA(string amka)
        {
            return

                 (from p in _context.Patients
                 join cd in _context.PersonalDetails on p.PersonalDetailsId equals cd.ID
                 where cd.AMKA.Equals(amka)
                 select p).Include("PersonalDetail").
                 Include("PersonalDetail.ContactDetails").Include("HelathFund")
                 .ToList();


        }

        /// <summary>
        /// Patients whose AMKA begins with the prefix; an empty prefix lists every patient.
        /// </summary>
        public IList<Patient> SearchPatientsByAmkaStartingWith(string amkaPrefix)
        {
            return
                 (from p in _context.Patients
                  join cd in _context.PersonalDetails on p.PersonalDetailsId equals cd.ID
                  where cd.AMKA.StartsWith(amkaPrefix)
                  select p).Include("PersonalDetail").
                 Include("PersonalDetail.ContactDetails").Include("HelathFund")
                 .ToList();
        }

        /// <summary>
        /// Reads a year search such as "&lt;1980", "&gt;1980", "=1980" or the inclusive range
        /// "1980-1990". The result stays the empty list whenever the text cannot be read.
        /// </summary>
        public IList<Patient> SearchPatientsByDateOfBirth(string searchText)
        {

            IList<Patient> list = new List<Patient>();
            searchText = searchText.Trim();
            // An empty or all-blank string matches nothing; otherwise the first character decides
            // the search mode.
            if (searchText.Length == 0)
                return list;
            switch (searchText[0])
            {
                case '<':
                    // Trim strips the sign from both ends, and int.TryParse allows spaces around the
                    // number, so "< 1980" gives 1980. A non-numeric year matches nothing.
                    int year;
                    if (!int.TryParse(searchText.Trim(new char[] { '<' }), out year))
                        break;
                    list = (from p in _context.Patients
                            join pd in _context.PersonalDetails on p.PersonalDetailsId equals pd.ID
                            where pd.DateOfBirth.Year < year
                            select p).Include("PersonalDetail").Include("PersonalDetail.ContactDetails").Include("HelathFund")
                 .ToList();
                    break;

                // Same as the '<' branch with the opposite comparison, so ">1990" keeps births
                // from 1991 on.
                case '>':
                    if (!int.TryParse(searchText.Trim(new char[] { '>' }), out year))
                        break;
                    list = (from p in _context.Patients
                            join pd in _context.PersonalDetails on p.PersonalDetailsId equals pd.ID
                            where pd.DateOfBirth.Year > year
                            select p).Include("PersonalDetail").Include("PersonalDetail.ContactDetails").Include("HelathFund")
                 .ToList();
                    break;

                // "=1975" keeps only patients born in 1975.
                case '=':
                    if (!int.TryParse(searchText.Trim(new char[] { '=' }), out year))
                        break;
                    list = (from p in _context.Patients
                            join pd in _context.PersonalDetails on p.PersonalDetailsId equals pd.ID
                            where pd.DateOfBirth.Year == year
                            select p).Include("PersonalDetail").Include("PersonalDetail.ContactDetails").Include("HelathFund")
                 .ToList();
                    break;

                default:
                    // With no leading sign, the text must be two years joined by one dash.
                    // "1980-1990" splits into 1980 and 1990 and keeps both end years. Any other
                    // number of parts leaves the list empty, and int.Parse throws a
                    // FormatException when a part is not a number. If the first year is above the
                    // second, no row can match.
                    string[] years = searchText.Split(new char[] { '-' });
                    if (years.Length == 2)
                    {
                        int x,y;
                        x = int.Parse(years[0]);
                        y = int.Parse(years[1]);
                        list = (from p in _context.Patients
                                join pd in _context.PersonalDetails on p.PersonalDetailsId equals pd.ID
                                where pd.DateOfBirth.Year >= x && pd.DateOfBirth.Year  <= y
                                select p).Include("PersonalDetail").Include("PersonalDetail.ContactDetails").Include("HelathFund")
                     .ToList();
                    }
                    break;
            }


            return list;
        }

        /// <summary>
        /// Finds the personal details of a doctor whose AMKA equals the given one, with that
        /// record's contact details loaded. Returns null when no doctor has that AMKA.
        /// </summary>
        public PersonalDetail PatientIsDoctor(string patientAMKA)
        {
            var query = from d in _context.Doctors
                        join pd in _context.PersonalDetails on d.PersonalDetailsId equals pd.ID
                        where pd.AMKA == patientAMKA
                        select pd;

            if (query != null)
                query = query.Include("ContactDetails");

            return query.FirstOrDefault();
        }

        /// <summary>
        /// Patients with at least one visit on or after midnight daysBack days ago, by local time.
        /// </summary>
        public IList<Patient> GetLatestPatients(int daysBack)
        {
            DateTime now = DateTime.Now;
            now = now.Date;
            // For daysBack 3, the cut-off is midnight three days before today, so visits from that
            // day onward count; zero means visits from today only.
            DateTime nMinusDaysDateTime = now.AddDays(-daysBack);


            // TruncateTime drops the time of day on the database side, so the comparison is by
            // date alone. Distinct reduces a patient with several recent visits to one entry.
            var query = (from p in _context.Patients
                         join v in _context.Visits
                         on p.ID equals v.PatientId
                         where EntityFunctions.TruncateTime(v.VisitDate) >=
                         EntityFunctions.TruncateTime(nMinusDaysDateTime)
                         select p)
                         .Include("PersonalDetail")
                         .Include("PersonalDetail.ContactDetails")
                         .Include("HelathFund").Distinct().ToList();

            return query;
        }
    }
}
