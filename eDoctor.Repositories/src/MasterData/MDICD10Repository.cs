/*
 * Reads ICD10 master data. It looks up a whole row or just its Code by ID, and it looks up a row
 * by Code, keeping only rows that are valid today.
 */
using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories.MasterData
{
    public class MDICD10Repository : BaseRepository<MDICD10>
    {
        private IDataContext _context;

        public MDICD10Repository(IDataContext context)
            : base(context.MDICD10s)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }
        public MDICD10 GetByICD10Id(int ID)
        {

            return _context.MDICD10s.Where(mdm => mdm.ID == ID).FirstOrDefault();
        }


        public MDICD10 GetActiveICD10ByCode(string code)
        {
            // Date strips the time of day, so validity is judged on the local calendar day.
            DateTime timeNow = DateTime.Now.Date;

            // A row is valid when it started on or before today and has no end date or one after
            // today; a row whose EndDate equals today fails EndDate > today and is excluded.
            return _context.MDICD10s.Where(mdm => mdm.Code == code).Where(mdm => mdm.StartDate <= timeNow).Where(mdm => mdm.EndDate == null || mdm.EndDate > timeNow).FirstOrDefault();
        }

 
        public String GetCodeByICD10Id(int ID)
        {

            return _context.MDICD10s.Where(mdm => mdm.ID == ID).Select(mdm => mdm.Code).FirstOrDefault();
        }

    }
}
