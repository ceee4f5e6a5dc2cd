/*
 * Tracks how often the doctor uses each catalog medicine through DoctorsMedicine rows linked to
 * MDMedicine. IncrementMedicinePopularity finds or creates the row for a medicine, raises its
 * count and records the last disease chosen, while getPopulars and getLastDiseaseByMDMedicineID
 * read those values back. Changes are only staged in the shared context; nothing here saves them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eDoctor.Model;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Repository class for the DoctorsMedicine entity.
    /// </summary>
    /// <date>27-Oct-2011</date>
    public class DoctorsMedicineRepository : BaseRepository<DoctorsMedicine>
    {
        private IDataContext _context = null;

        /// <summary>
        /// Initializes a new instance of the DoctorsMedicineRepository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public DoctorsMedicineRepository(IDataContext context)
            : base(context.DoctorsMedicines)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }
            _context = context;
        }

        public DoctorsMedicine GetByBarcode(String strBarcode)
        {
            return _context.DoctorsMedicines.Where(medicine => medicine.MDMedicine.Barcode == strBarcode).FirstOrDefault();
        }

        /// <summary>
        /// Matches on the linked MDMedicine's ID, not on the tracking row's own ID.
        /// </summary>
        public DoctorsMedicine GetByID(long ID)
        {
            return _context.DoctorsMedicines.Where(medicine => medicine.MDMedicine.ID == ID).FirstOrDefault();
        }

        /// <summary>
        /// Returns false only when the ID is absent from the catalog. A first use creates a row
        /// with Count 0, which the increment raises to 1. The default -1 means no disease and
        /// clears LastDiseaseID.
        /// </summary>
        public Boolean IncrementMedicinePopularity(long MDMedicineID, long MDMedicineDiseaseID = -1)
        {
            DoctorsMedicine medicine = this.GetByID(MDMedicineID);

            if (medicine == null)
            {
                MDMedicine mdmedicine = _context.MDMedicines.Where(md => md.ID == MDMedicineID).FirstOrDefault();
                if (mdmedicine == null)
                {
                    return false;
                }

                DoctorsMedicine newMedicine = new DoctorsMedicine();
                newMedicine.Count = 0;
                newMedicine.MDMedicine = mdmedicine;
                _context.DoctorsMedicines.AddObject(newMedicine);
                medicine = newMedicine;

            }
            medicine.Count ++;
            if (MDMedicineDiseaseID == -1)
                medicine.LastDiseaseID = null;
            else
                medicine.LastDiseaseID = MDMedicineDiseaseID;

            return true;
        }

        public IList<DoctorsMedicine> getPopulars(int iCount)
        {
            return _context.DoctorsMedicines.OrderByDescending(i => i.Count).Take(iCount).ToList<DoctorsMedicine>();
        }

        /// <summary>
        /// Joins disease rows to tracking rows by medicine and keeps the one whose ID equals the
        /// stored LastDiseaseID; when that is null nothing matches and the result is null.
        /// </summary>
        public MDMedicineDisease getLastDiseaseByMDMedicineID(long MDMedicineID)
        {
            var data = from medicineDisease in _context.MDMedicineDiseases
                        join doctorMed in _context.DoctorsMedicines on medicineDisease.MedicineID equals doctorMed.MedicineID
                        where (doctorMed.MedicineID == MDMedicineID && doctorMed.LastDiseaseID == medicineDisease.ID) 
                        select medicineDisease;

            return data.FirstOrDefault<MDMedicineDisease>();
        }

    }
}
