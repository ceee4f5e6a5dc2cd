/*
 * Looks up Setting rows through the data context on top of BaseRepository, finding one by its
 * SettingsCode.
 */
using System;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    public class SettingRepository : BaseRepository<Setting> 
    {
        IDataContext _context;

        public SettingRepository(IDataContext context) : base(context.Settings)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            this._context = context;
        }

        public Setting GetSettingByCode(SettingsCode code) 
        {
            // The enum is compared as its int value against the stored Code; null comes back when
            // no setting has it.
            return _context.Settings.Where(s => s.Code == (int)code).FirstOrDefault();
        }
    }
}
