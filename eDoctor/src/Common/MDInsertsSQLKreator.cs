/*
 * Builds an SQL script of INSERT statements for master-data rows (execution units, ICD-10 codes,
 * medicines, examinations and examination prices) and writes it to a file. Each add method formats
 * one entity into text and appends it to one growing string; for medicines and examinations it
 * also formats their child rows. The order of calls therefore sets the order of statements in the
 * script. Private helpers turn typed values into SQL literals: quoted strings with doubled
 * apostrophes, '1'/'0' booleans, dot-decimal numbers, yyyy-MM-dd HH:mm:ss dates, and null for
 * missing nullable values. CreateSQLScript then writes everything gathered so far in one pass.
 */
using eDoctor.Model;
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.IO;

namespace eDoctor.Common
{
    /// <summary>
    /// One instance gathers one script. There is no reset, so starting an empty script needs a
    /// fresh instance.
    /// </summary>
    public class MDInsertsSQLKreator
    {
        /// <summary>
        /// Grows with every add call and is never cleared; CreateSQLScript writes its whole content
        /// each time it runs.
        /// </summary>
        private string SQLCommandsString = "";

        /// <summary>
        /// Adds the MDExecutionUnit's list which are retrieved from the webservice to the output string which create sqlfile.
        /// </summary>
        /// <param name="MDExecutionUnitsList"></param>
        public void addMDExecutionUnitsListInsertSQLString(List<MDExecutionUnit> MDExecutionUnitsList)
        {
            // Statements for the whole list are built locally and appended to the script once at
            // the end.
            string strAddSQLString = "";

            // An empty list adds nothing; each unit becomes its own one-line INSERT.
            foreach (var MDExecutionUnit in MDExecutionUnitsList)
            {
                // No column list is given, so the two values must line up with the table's column
                // order.
                strAddSQLString += "INSERT INTO \"main\".\"MDExecutionUnit\" VALUES (";

                // Numeric IDs go in unquoted; text goes through getSQLStringValue, which quotes it
                // and doubles apostrophes.
                strAddSQLString += MDExecutionUnit.ID.ToString() + ", ";
                strAddSQLString += getSQLStringValue(MDExecutionUnit.Title);

                strAddSQLString += ");" + "\n";
            }

            this.SQLCommandsString += strAddSQLString;
        }

        /// <summary>
        /// Adds the MDICD10 which is retrieved from the webservice to the output string which create sqlfile.
        /// </summary>
        /// <param name="MDICD10"></param>
        public void addMDICD10InsertSQLString(MDICD10 MDICD10)
        {
            // Positional INSERT: the ten values below must follow the MDICD10 table's column order
            // exactly, so adding or reordering a column means changing this sequence.
            string strAddSQLString = "INSERT INTO \"main\".\"MDICD10\" VALUES (";

            strAddSQLString += MDICD10.ID.ToString() + ", ";
            strAddSQLString += getSQLStringValue(MDICD10.Code) + ", ";
            strAddSQLString += getSQLStringValue(MDICD10.Title) + ", ";
            strAddSQLString += getSQLStringValue(MDICD10.Description) + ", ";
            strAddSQLString += getSQLBooleanValue(MDICD10.NotUpdPharCost) + ", ";
            strAddSQLString += getSQLBooleanValue(MDICD10.OnlyByProtocol) + ", ";

            // UpdateDate, StartDate and EndDate may be missing and then become an unquoted null.
            // InsertDate always has a value and is always quoted.
            strAddSQLString += getSQLDatetimeNullableValue(MDICD10.UpdateDate) + ", ";
            strAddSQLString += getSQLDatetimeValue(MDICD10.InsertDate) + ", ";

            strAddSQLString += getSQLDatetimeNullableValue(MDICD10.StartDate) + ", ";
            strAddSQLString += getSQLDatetimeNullableValue(MDICD10.EndDate);

            // Every statement ends with ');' and a newline, so the file holds one statement per
            // line.
            strAddSQLString += ");" + "\n";

            this.SQLCommandsString += strAddSQLString;
        }

        /// <summary>
        /// Adds the MDMedicine which is retrieved from the webservice to the output string which create sqlfile.
        /// </summary>
        /// <param name="MDMedicine"></param>
        public void addMDMedicineInsertSQLString(MDMedicine MDMedicine)
        {
            // Positional INSERT with no column list. The long value sequence below must match the
            // MDMedicine table's column order, and a missing or extra value shifts every later
            // column.
            string strAddSQLString = "INSERT INTO \"main\".\"MDMedicine\" VALUES (";

            strAddSQLString += MDMedicine.ID.ToString() + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.CommercialName) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.Eofcode) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.Barcode) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.FormCode) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.InCirculation) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.Content) + ", ";
            // Non-nullable decimals are always written as quoted literals; for example, 12,5 under
            // a comma-decimal culture becomes '12.5'.
            strAddSQLString += getSQLDecimalValue(MDMedicine.PiecesPerPackage) + ", ";
            strAddSQLString += getSQLDecimalValue(MDMedicine.DosePerPackage) + ", ";
            strAddSQLString += getSQLDecimalValue(MDMedicine.WholesalePrice) + ", ";
            strAddSQLString += getSQLDecimalValue(MDMedicine.RetailPrice) + ", ";
            strAddSQLString += getSQLDecimalValue(MDMedicine.RetailReducedPrice) + ", ";
            strAddSQLString += getSQLDecimalValue(MDMedicine.HospitalPrice) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.Withdrawn) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.NonPrescriptable) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.HighCost) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.ExecutedAtIka) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.Drug) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.DesensitizationVaccine) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.HospitalMedicine) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.Ifet) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.ATCCode) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.SpecialAntibiotics) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.DoseUnit) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.PackageForm) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.DailyDose) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.Producer) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.MedicineType) + ", ";
            strAddSQLString += getSQLDecimalValue(MDMedicine.ReferencePrice) + ", ";
            strAddSQLString += getSQLDecimalValue(MDMedicine.ReferenceReducedPrice) + ", ";

            // Nullable numbers and flags use the nullable helpers, so an absent value is written
            // as SQL null, not as 0 or '0'.
            strAddSQLString += getSQLDecimalNullableValue(MDMedicine.ParticipationPercentage) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDMedicine.MedicineGroupID) + ", ";

            strAddSQLString += getSQLBooleanValue(MDMedicine.DefaultPercentage) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.NoInn) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.NegativeList) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.PositiveList) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.SpecialImport) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.N3816) + ", ";

            strAddSQLString += getSQLLongNullableValue(MDMedicine.ExecutionUnitID) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.GroupInfo) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.InClusterWithGeneric) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.ClusterCode) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.OnlyByProtocol) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.NotInPharCost) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.EopyyPreapproval) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.ivf) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.MedicineTypeAll) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.InfoPopup) + ", ";
            strAddSQLString += getSQLNullableBooleanValue(MDMedicine.Vaccine) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.IsConsumable) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.IsFluantiviral) + ", ";
            strAddSQLString += getSQLDatetimeNullableValue(MDMedicine.UpdateDate) + ", ";
            strAddSQLString += getSQLDatetimeValue(MDMedicine.InsertDate) + ", ";
            strAddSQLString += getSQLBooleanValue(MDMedicine.TypeOException) + ", ";
            strAddSQLString += getSQLNullableBooleanValue(MDMedicine.DefaultDosageRequired) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDMedicine.DefaultDoseDaysNo) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDMedicine.DefaultMedicineFrequencyID) + ", ";
            strAddSQLString += getSQLDecimalNullableValue(MDMedicine.DefaultDoseUnitNo) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDMedicine.DefaultQuantityPrescribed) + ", ";
            strAddSQLString += getSQLDecimalNullableValue(MDMedicine.ValUnderdoseThres) + ", ";
            strAddSQLString += getSQLDecimalNullableValue(MDMedicine.ValOverdoseThres) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.UnderdoseMessageType) + ", ";
            strAddSQLString += getSQLStringValue(MDMedicine.OverdoseMessageType) + ", ";
            strAddSQLString += getSQLNullableBooleanValue(MDMedicine.LimitedExecution) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDMedicine.LimitedExecutionUnitID) + ", ";
            strAddSQLString += getSQLNullableBooleanValue(MDMedicine.isDeliverable) + ",";
            strAddSQLString += getSQLNullableBooleanValue(MDMedicine.medOpinionRequired);

            strAddSQLString += ");" + "\n";

            // Child rows follow the medicine's own INSERT in the same block, so the parent row
            // comes first in the script, and each child uses the parent's ID as MedicineID. The
            // collection must not be null; an empty one adds no rows.
            foreach(var MDMedicineActiveSubstance in MDMedicine.MDMedicineActiveSubstances)
            {
                // This insert names its three columns, so it does not depend on the table's full
                // column order.
                strAddSQLString += "INSERT INTO \"main\".\"MDMedicineActiveSubstance\"(MedicineID, ActiveSubstanceID, MainActiveSubstance) VALUES (";
                strAddSQLString += MDMedicine.ID.ToString() + ", ";
                strAddSQLString += MDMedicineActiveSubstance.ActiveSubstanceID.ToString() + ", ";
                strAddSQLString += getSQLBooleanValue(MDMedicineActiveSubstance.MainActiveSubstance);

                strAddSQLString += ");" + "\n";
            }

            // Disease links come after all active-substance rows of the same medicine and are also
            // keyed by the medicine's ID.
            foreach (var MDMedicineDisease in MDMedicine.MDMedicineDiseases)
            {
                strAddSQLString += "INSERT INTO \"main\".\"MDMedicineDisease\"(MedicineID, DiseaseID, ParticipationPercentageID) VALUES (";
                strAddSQLString += MDMedicine.ID.ToString() + ", ";
                strAddSQLString += MDMedicineDisease.DiseaseID.ToString() + ", ";
                strAddSQLString += MDMedicineDisease.ParticipationPercentageID.ToString();

                strAddSQLString += ");" + "\n";
            }

            // The medicine, substance and disease statements are appended together as one chunk.
            this.SQLCommandsString += strAddSQLString;
        }

        /// <summary>
        /// Adds the MDExamination which is retrieved from the webservice to the output string which create sqlfile.
        /// </summary>
        /// <param name="MDExamination"></param>
        public void addMDExaminationInsertSQLString(MDExamination MDExamination)
        {
            // Fifteen positional values follow, matched to the MDExamination table's column order.
            string strAddSQLString = "INSERT INTO \"main\".\"MDExamination\" VALUES (";

            strAddSQLString += MDExamination.ID.ToString() + ", ";
            strAddSQLString += getSQLLongNullableValue(MDExamination.ExaminationGroupID) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDExamination.ExaminationSubgroupID) + ", ";
            strAddSQLString += getSQLStringValue(MDExamination.Description) + ", ";
            strAddSQLString += getSQLStringValue(MDExamination.Keywords) + ", ";
            strAddSQLString += getSQLBooleanValue(MDExamination.Active) + ", ";
            strAddSQLString += getSQLBooleanValue(MDExamination.IsTreatment) + ", ";
            strAddSQLString += getSQLStringValue(MDExamination.CodeEdapi) + ", ";
            strAddSQLString += getSQLBooleanValue(MDExamination.Screening) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDExamination.DoctorSortOrder) + ", ";
            strAddSQLString += getSQLLongNullableValue(MDExamination.ExaminationWideGroupID) + ", ";
            strAddSQLString += getSQLStringValue(MDExamination.InfoExternalLink) + ", ";
            strAddSQLString += getSQLDatetimeNullableValue(MDExamination.UpdateDate) + ", ";
            strAddSQLString += getSQLDatetimeValue(MDExamination.InsertDate) + ", ";
            strAddSQLString += getSQLBooleanValue(MDExamination.IsHighCost);

            strAddSQLString += ");" + "\n";

            // Six values are appended after the six named columns, in the same order.
            foreach (MDExamSocialInsurance MDExamSocialInsurance in MDExamination.MDExamSocialInsurances)
            {
                strAddSQLString += "INSERT INTO \"main\".\"MDExamSocialInsurance\"(ExaminationID, SocialInsuranceID, Description, IsCompensatable, IsActive, InfoMessage) VALUES (";
                // Every social-insurance row takes the examination's ID, so these rows follow the
                // examination row they refer to.
                strAddSQLString += MDExamination.ID.ToString() + ", ";
                strAddSQLString += MDExamSocialInsurance.SocialInsuranceID.ToString() + ", ";
                strAddSQLString += getSQLStringValue(MDExamSocialInsurance.Description) + ", ";
                strAddSQLString += getSQLBooleanValue(MDExamSocialInsurance.IsCompensatable) + ", ";
                strAddSQLString += getSQLBooleanValue(MDExamSocialInsurance.IsActive) + ", ";
                strAddSQLString += getSQLStringValue(MDExamSocialInsurance.InfoMessage);

                strAddSQLString += ");" + "\n";
            }

            this.SQLCommandsString += strAddSQLString;
        }

        /// <summary>
        /// Adds the MDExaminationPrice which is retrieved from the webservice to the output string which create sqlfile.
        /// </summary>
        /// <param name="MDExaminationPrice"></param>
        public void addMDExaminationPriceInsertSQLString(MDExaminationPrice MDExaminationPrice)
        {
            // Because the columns are named, any table column left out takes its default; the six
            // values below follow the listed order.
            string strAddSQLString = "INSERT INTO \"main\".\"MDExaminationPrice\"(ExaminationID, StartDate, ExpiryDate, Price, UpdateDate, InsertDate) VALUES (";

            // Only ExpiryDate, Price and UpdateDate may be null here; StartDate and InsertDate are
            // always written as dates.
            strAddSQLString += MDExaminationPrice.ExaminationID.ToString() + ", ";
            strAddSQLString += getSQLDatetimeValue(MDExaminationPrice.StartDate) + ", ";
            strAddSQLString += getSQLDatetimeNullableValue(MDExaminationPrice.ExpiryDate) + ", ";
            strAddSQLString += getSQLDecimalNullableValue(MDExaminationPrice.Price) + ", ";
            strAddSQLString += getSQLDatetimeNullableValue(MDExaminationPrice.UpdateDate) + ", ";
            strAddSQLString += getSQLDatetimeValue(MDExaminationPrice.InsertDate);

            strAddSQLString += ");" + "\n";

            this.SQLCommandsString += strAddSQLString;
        }

        /// <summary>
        /// Gets a boolean value and returns the appropriate SQL boolean value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLBooleanValue(bool value)
        {
            // Booleans are written as quoted text '1' or '0', not as SQL TRUE/FALSE keywords; true
            // gives '1'.
            if (value)
            {
                return "'1'";
            }
            else
            {
                return "'0'";
            }
        }

        /// <summary>
        /// Gets a nullable boolean value and returns the appropriate SQL boolean value or null.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLNullableBooleanValue(bool? value)
        {
            // A missing value becomes an unquoted null; a present one is formatted like a plain
            // bool.
            if (value.HasValue)
            {
                return getSQLBooleanValue(value.Value);
            }
            else
            {
                return "null";
            }
        }

        /// <summary>
        /// Gets a string value and returns the appropriate SQL string value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLStringValue(string value)
        {
            // Apostrophes are doubled so they stay inside the literal: it's becomes 'it''s'.
            if (value != null)
            {
                value = value.Replace("'", "''");
            }

            // A null string does not become SQL null. Concatenating null gives '', an empty quoted
            // literal.
            return "'" + value + "'";
        }

        /// <summary>
        /// Gets a decimal value and returns the appropriate SQL decimal value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLDecimalValue(decimal value)
        {
            // ToString uses the current culture, which may use a comma as the decimal separator.
            // The comma is swapped for a dot, so 3,75 becomes '3.75', and the result is quoted
            // like text.
            return "'" + value.ToString().Replace(",", ".") + "'";
        }

        /// <summary>
        /// Gets a decimal? value and returns the appropriate SQL decimal value or null.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLDecimalNullableValue(decimal? value)
        {
            if (value.HasValue)
            {
                return getSQLDecimalValue(value.Value);
            }
            else
            {
                return "null";
            }
        }

        /// <summary>
        /// Gets a datetime value and returns the appropriate SQL datetime value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLDatetimeValue(DateTime value)
        {
            // Uses a fixed 24-hour pattern, so 2:07:09 PM on the 5th of March gives a string
            // ending in '-03-05 14:07:09'. Fractional seconds and time-zone information are
            // dropped.
            return "'" + value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }

        /// <summary>
        /// Gets a datetime? value and returns the appropriate SQL datetime value or null.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLDatetimeNullableValue(DateTime? value)
        {
            if (value.HasValue)
            {
                return getSQLDatetimeValue(value.Value);
            }
            else
            {
                return "null";
            }
        }

        /// <summary>
        /// Gets a long? value and returns the appropriate SQL long value or null.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string getSQLLongNullableValue(long? value)
        {
            if (value.HasValue)
            {
                // Long values go in unquoted, unlike decimals: 42 gives 42.
                return value.Value.ToString();
            }
            else
            {
                return "null";
            }
        }

        /// <summary>
        /// Create a sql file with provides filename.
        /// </summary>
        /// <param name="strFilename"></param>
        public void CreateSQLScript(string strFilename)
        {
            try
            {
                // Any file already at the path is deleted, then the whole script is written with
                // one Write call. The using block closes the writer even if Write throws.
                if (File.Exists(strFilename))
                {
                    File.Delete(strFilename);
                }

                using (StreamWriter outputFile = new StreamWriter(strFilename))
                {
                    outputFile.Write(SQLCommandsString);
                }
            }
            catch (Exception ex)
            {
                // Errors from the delete or the write go to the Enterprise Library exception
                // policy named UIPolicy. Its returned recommendation is ignored, so this method
                // does not rethrow on its own account.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
            }
        }
    }
}
