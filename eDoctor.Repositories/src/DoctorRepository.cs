/*
 * Reads the single Doctor record and formats text from it: a multi-line signature and two-letter
 * initials. Both formatters go through GetDoctor, and any failure is wrapped in an
 * ApplicationException, passed to the "UIPolicy" exception policy and turned into an empty string.
 */
using System;
using System.Linq;
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;

namespace eDoctor.Repositories
{
    /// <summary>
    /// Repository class for the Doctor entity.
    /// </summary>
    /// <date>19-Sep-2010</date>
    public class DoctorRepository : BaseRepository<Doctor>
    {
                 /// <summary>
        /// The database context which is wrapped by this repository and allows us to access our entities
        /// </summary>
        private IDataContext _context = null;
        
        /// <summary>
        /// Initializes a new instance of the DoctorRepository class by
        /// setting its underlying context.
        /// </summary>		
        /// <param name="context">The context to use for data access</param>
        public DoctorRepository(IDataContext context)
            : base(context.Doctors)
        {
            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            _context = context;
        }

        /// <summary>
        /// Counts all doctor rows before reading the first, so an empty table or a second doctor
        /// makes this throw rather than pick one.
        /// </summary>
        public Doctor GetDoctor()
        {
            var doc = _context.Doctors.Select(d => d);
            
            if(doc.Count() != 1){
                throw new Exception("None or more than one doctors found in db");
            }
           
            return doc.FirstOrDefault();
        }


        public String getSuggestedSignature()
        {
            
             try
        	{
                    Doctor doctor  = GetDoctor();

                    // Lines are joined with CRLF: surname and name, then the speciality title,
                    // then the address block, then the tax number line.
                    String signature = doctor.PersonalDetail.Surname + " " + doctor.PersonalDetail.Name + "\r\n";
                    signature += doctor.Speciality.Title + "\r\n";

                    ContactDetail contact = doctor.PersonalDetail.ContactDetails.FirstOrDefault();

                    // Only the first contact detail is used, and without one the address block is
                    // skipped; inside it a null StreetNumber, PostCode or PhoneNumber throws on
                    // Equals, and the catch below returns an empty signature.
                    if (contact != null)
                    {
                        signature += contact.StreetNumber;
                        // The dash is added whenever a street is present, even with an empty city,
                        // so StreetNumber "12" and City "" give "12 - " followed by a line break.
                        if (!contact.StreetNumber.Equals("")) signature += " - ";
                        signature += contact.City;
                        if (!contact.StreetNumber.Equals("") || !String.IsNullOrEmpty(contact.City)) signature += "\r\n";
                        if (!contact.PostCode.Equals("")) signature += "Τ.Κ. " + contact.PostCode;
                        if (!contact.PhoneNumber.Equals("")) signature += " ΤΗΛ. " + contact.PhoneNumber + "\r\n";
                    }

                    signature += "ΑΦΜ " + doctor.PersonalDetail.AFM;

                    return signature;

        	}
        	catch (Exception ex)
        	{
                ApplicationException aex = new ApplicationException("Πρόβλημα με την δημιουργία απόδειξης ΕΟΠΥΥ", ex);
                ExceptionPolicy.HandleException(aex, "UIPolicy");
                return "";
        	}
                
        }

        public String getDocInitials()
        {
            try
            {
                Doctor doctor = GetDoctor();

                // Takes the first character of Name, then of Surname; an empty or null part
                // throws, and the catch returns an empty string.
                return doctor.PersonalDetail.Name[0].ToString() + doctor.PersonalDetail.Surname[0].ToString();
                
            }
            catch (Exception ex)
            {
                ApplicationException aex = new ApplicationException("Πρόβλημα με την άντληση στοιχείων.", ex);
                ExceptionPolicy.HandleException(aex, "UIPolicy");
                return "";
            }

        }
	}
}
