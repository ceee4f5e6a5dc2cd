namespace eDoctor.Common.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data.Objects.DataClasses;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
	using CommonServiceLocator;
	using Microsoft.Web.WebView2.Core;
	using eDoctor.Entities;
	using eDoctor.Model;
	using eDoctor.Repositories;
	using Newtonsoft.Json;
	using Telerik.Windows.Controls.GridView;
	using Postman.JsonGeneratedClasses.Prescriptions;
	using Postman.Services;
	using Postman;
	using Postman.JsonModels;
	using Utilities;
	using System.ServiceModel;
	using eDoctor.ViewModel;
	using global::System.IO;
	using global::Postman.JsonGeneratedClasses.Visits;

	public partial class PrescriptionControl : UserControl, INotifyPropertyChanged, IEditPrescription, IGetCopyDoctor, IDisposable, IDeleteTreatmentProtocolStep, IGetICD10sFromVisitTreatmentProtocols, IGetPatientAllergies
	{
		/// <summary>
		/// Builds the e-prescription message from the JSON template file. Each list in the template
		/// is expected to hold one prototype entry at index 0. That entry is taken, the list is
		/// cleared, and one deep clone is appended per item. If any of these lists is empty in the
		/// template, the [0] read throws: icd10s, meds, prescriptionReferences, and each med's
		/// active substances, ICD-10s and exceptions.
		/// </summary>
		private Postman.JsonGeneratedClasses.Prescriptions.JSPrescription GetJSPrescriptionFromControls(List<eDoctor.Entities.PrescriptionRuleOverride> overrides = null, string strPatientMobile = null)
		{
			JSPrescription jsPrescription = JsonConvert.DeserializeObject<JSPrescription>(Postman.JsonModels.XMLandJsonUtils.LoadJsonDocument(Service.preJsonModel_FilePathName).ToString());

			jsPrescription.ResetFields();

			SetDoctorConnectionDataOnPrescription(jsPrescription);

			// Nullable flags count as "1" only when true, so null is sent as "0".
			jsPrescription.preIschronicIllness.value = MyPrescription.PreIsChronicIllness == true ? "1" : "0";
			jsPrescription.isMonthlyPresc.value = MyPrescription.PreIsMonthlyPresc == true ? "1" : "0";
			jsPrescription.prescStartDate.value = String.Format("{0:yyyyMMdd}", MyPrescription.PreStartDate);
			jsPrescription.preStartDate.value = String.Format("{0:yyyyMMdd}", MyPrescription.PreStartDate);
			jsPrescription.repetitionId.value = MyPrescription.PreRepeatType == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreRepeatType.ID.ToString();
			jsPrescription.prescType.value = MyPrescription.PrescType == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PrescType.ID.ToString();
			// No repetition period is sent when there is no repeat type or the repeat type ID is
			// 1.
			jsPrescription.ifRepetitive_repetitionPeriod.value = MyPrescription.PreRepeatType == null || MyPrescription.PreRepeatType.ID == 1 ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreRepeatPeriod.ID.ToString();

			// New and copied prescriptions send the all-zeros barcode with status "new", while
			// edits resend the existing barcode with "completed". Any other mode leaves both
			// fields as the template has them.
			if (ManageMode == PrescriptionManageMode.CREATE || ManageMode == PrescriptionManageMode.COPY)
			{
				jsPrescription.preBarcode.value = "0000000000000";
				jsPrescription.preStatusCode.value = "new";
			}
			else if (ManageMode == PrescriptionManageMode.EDIT)
			{
				jsPrescription.preBarcode.value = MyPrescription.PreBarcode;
				jsPrescription.preStatusCode.value = "completed";
			}

			jsPrescription.internalWsPreId.value = "0000000";
			jsPrescription.preIsCopiedFromOtherDoctor.value = MyPrescription.ContainsGnomateusi == true ? "1" : "0";

			// When copying another doctor's opinion, either that doctor's details are sent or the
			// opinion barcode is sent with those details blanked. They are never sent together.
			if (MyPrescription.ContainsGnomateusi == true)
			{
				if (HasSendBarcode == false)
				{
					jsPrescription.preOtherDoctorsName.value = MyPrescription.DoctorAMKAGnomateusis == null || MyPrescription.DoctorAMKAGnomateusis == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.DoctorAMKAGnomateusis;
					jsPrescription.preDateCopiedFromOtherDoctor.value = String.Format("{0:yyyyMMdd}", MyPrescription.DateGnomateusis);
					jsPrescription.preNameCopiedFromOtherDoctor.value = MyPrescription.DoctorNameGnomateusis;
					jsPrescription.preIDCopiedFromOtherDoctor.value = GetDoctorSpecialtyIDWithSpecialtyName(MyPrescription.DoctorSpecialityGnomateusis);
				}
				else
				{
					jsPrescription.preBarcodeGnomateusis.value = MyPrescription.BarcodeGnomateusis;

					jsPrescription.preOtherDoctorsName.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
					jsPrescription.preDateCopiedFromOtherDoctor.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
					jsPrescription.preNameCopiedFromOtherDoctor.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
					jsPrescription.preIDCopiedFromOtherDoctor.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
				}
			}

			jsPrescription.prePatientChoiceForHomeDelivery.value = MyPrescription.HomeDelivery == true ? "1" : "0";

			// Outside EOPYY insurance this field keeps the template's value.
			if (InsuranceToEOPYY)
			{
				jsPrescription.preAllMedsDeliverable.value = AllMedsDeliverable == true ? "1" : "0";
			}

			jsPrescription.preFreeTextDiagnosis.value = MyPrescription.PreFreeTextDiagnosis == null || MyPrescription.PreFreeTextDiagnosis == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreFreeTextDiagnosis;

			Value3 preIcd10Value = jsPrescription.icd10s.value[0];
			jsPrescription.icd10s.value.Clear();

			foreach (eDoctor.Entities.MyICD10 icd10 in MyPrescription.ICD10s)
			{
				Value3 preIcd10ValueClone = Value3.DeepClone<Value3>(preIcd10Value);
				preIcd10ValueClone.preIcd10Code.value = icd10.ModelICD10.Code;
				preIcd10ValueClone.preIcd10HandWrittenDiagnosis.value = icd10.Icd10CurrentLabel;
				preIcd10ValueClone.preIcd10Label.value = icd10.ModelICD10.Title;

				jsPrescription.icd10s.value.Add(preIcd10ValueClone);
			}

			jsPrescription.preIsHightCost.value = MyPrescription.PreIsHighCost == true ? "1" : "0";
			jsPrescription.preVaccineDesensitization.value = MyPrescription.PreVaccineDesensitization == true ? "1" : "0";
			jsPrescription.prePerformedByByEOPYYpharmacy.value = MyPrescription.PreExecutedOnlyInEopyyPharmacy == true ? "1" : "0";
			jsPrescription.preContainsDrug.value = MyPrescription.PreContainsDrug == true ? "1" : "0";
			jsPrescription.preDrugCategoryId.value = MyPrescription.PreDrugCategoryId.HasValue ? MyPrescription.PreDrugCategoryId.Value.ToString() : JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();

			jsPrescription.preIsOneDose.value = MyPrescription.PreIsOneDose == true ? "1" : "0";
			jsPrescription.preIsIFET.value = MyPrescription.PreIsIfet == true ? "1" : "0";
			jsPrescription.preEoppyApprovalNeeded.value = MyPrescription.PreEoppyApprovalNeeded == true ? "1" : "0";
			jsPrescription.preOutOfEoppyPharmaceuticalExpenditure.value = MyPrescription.PreOutOfEoppyPharmaceuticalExpenditure == true ? "1" : "0";
			jsPrescription.isTwoMonthPresc.value = MyPrescription.IsTwoMonthPresc == true ? "1" : "0";
			jsPrescription.isEkasBeneficiary.value = MyPrescription.IsEkasBeneficiary == true ? "1" : "0";
			jsPrescription.containsMedsOfNegativeList.value = MyPrescription.PreContainsMedsOfNegativeList == true ? "1" : "0";

			jsPrescription.prescWithComName.value = MyPrescription.PreWithCommercialName == true ? "1" : "0";

			// The reason fields are filled only for commercial-name prescribing. Otherwise they
			// keep the template's values.
			if (MyPrescription.PreWithCommercialName == true)
			{
				jsPrescription.prescWithComNameReasonId.value = MyPrescription.PrescribingReasonWithCommercialName == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PrescribingReasonWithCommercialName.ID.ToString();
				jsPrescription.prescWithComNameCommentReasonId.value = MyPrescription.CommentPrescribingWithCommercialName == null || MyPrescription.CommentPrescribingWithCommercialName == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.CommentPrescribingWithCommercialName;
			}

			// A zero-participation type with an empty name is treated as not chosen.
			if (MyPrescription.ZeroParticipationType != null && MyPrescription.ZeroParticipationType.Name != "")
			{
				jsPrescription.preZeroPartisipationId.value = MyPrescription.ZeroParticipationType.ID.ToString();
			}

			// This points at the reference item whose id is "prescription_notes", which is added
			// near the end.
			jsPrescription.preNoteReferenceID.value = "#prescription_notes";

			// The prototypes must be read before Clear, or they are lost. The reference prototype
			// is reused after the loop for the prescription-wide notes item.
			Value4 preValue2 = jsPrescription.meds.value[0];
			jsPrescription.meds.value.Clear();

			Value2 prescriptionMedicineReferenceValue = jsPrescription.prescriptionReferences.value[0];
			jsPrescription.prescriptionReferences.value.Clear();

			// The counter starts at 1 and links each med to its reference items by shared id. For
			// example, the second med gets references "med_barcode_2" and "med_notes_2", and the
			// med points to them as "#med_barcode_2" and "#med_notes_2".
			int medCounter = 0;
			foreach (MyPrescriptionMedicine myPrescription in MyPrescription.Meds)
			{
				medCounter++;

				Value2 prescriptionMedicineReferenceBarcodeValue = Value2.DeepClone<Value2>(prescriptionMedicineReferenceValue);
				prescriptionMedicineReferenceBarcodeValue.itemID.value = "med_barcode_" + medCounter.ToString();
				prescriptionMedicineReferenceBarcodeValue.itemValue.value = myPrescription.MDMedicine.Barcode;
				jsPrescription.prescriptionReferences.value.Add(prescriptionMedicineReferenceBarcodeValue);

				if (myPrescription.MedComments != null && !(myPrescription.MedComments == ""))
				{
					Value2 prescriptionMedicineReferenceNotesValue = Value2.DeepClone<Value2>(prescriptionMedicineReferenceValue);
					prescriptionMedicineReferenceNotesValue.itemID.value = "med_notes_" + medCounter.ToString();
					prescriptionMedicineReferenceNotesValue.itemValue.value = myPrescription.MedComments == null || myPrescription.MedComments == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MedComments;
					jsPrescription.prescriptionReferences.value.Add(prescriptionMedicineReferenceNotesValue);
				}

				Value4 preValueClone = Value4.DeepClone<Value4>(preValue2);

				preValueClone.medBarcodeReferenceItemID.value = "#med_barcode_" + medCounter.ToString();

				// The notes reference id is set only when a notes item was added above. Otherwise
				// it keeps whatever the template prototype carried.
				if (myPrescription.MedComments != null && !(myPrescription.MedComments == ""))
				{
					preValueClone.medCommentsReferenceItemID.value = "#med_notes_" + medCounter.ToString();
				}

				preValueClone.medCodeId.value = myPrescription.MDMedicine.Eofcode;
				preValueClone.barcodeOfMedLine.value = myPrescription.MDMedicine.Barcode;
				// The display name joins commercial name, form code, content and package form with
				// single spaces. medName below uses the same text.
				preValueClone.epsosContainerPackagedMedicineName.value = myPrescription.MDMedicine.CommercialName + " " + myPrescription.MDMedicine.FormCode + " " + myPrescription.MDMedicine.Content + " " + myPrescription.MDMedicine.PackageForm;
				preValueClone.epsosContainerPackagedMedicineForm.value = myPrescription.MDMedicine.PackageForm;
				preValueClone.medDiseaseDesc.value = myPrescription.MedDisease == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MedDisease.Disease.Name;
				preValueClone.medDiseaseId.value = myPrescription.MedDisease == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MedDisease.Disease.ID.ToString();
				preValueClone.medDoseQuantityUnit.value = myPrescription.MDMedicine.DoseUnit;
				preValueClone.medDoseQuantityValue.value = myPrescription.DoseQuantity == null || myPrescription.DoseQuantity == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.DoseQuantity;
				preValueClone.medEpsosForm.value = myPrescription.MDMedicine.FormCode;
				preValueClone.medEpsosFormCode.value = myPrescription.MDMedicine.FormCode;
				preValueClone.medFrequencyUnit.value = myPrescription.getMedFrequencyUnit();
				preValueClone.medFrequencyValue.value = myPrescription.getMedFrequencyValue();

				// No generic-proposal flag is sent when prescribing by commercial name, or when
				// the visit's insurance is not EOPYY for this patient. Otherwise it follows the
				// med's GenSuggestion.
				if (MyPrescription.PreWithCommercialName == true ||
					!IsEopyyAccordingToActiveSocialInsurance(PatientInfo, ActiveVisit.patientInsuranceAgencyId_History.value))
				{
					preValueClone.medHasProposalGeneric.value = JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription();
				}
				else
				{
					preValueClone.medHasProposalGeneric.value = myPrescription.GenSuggestion == true ? "1" : "0";
				}

				preValueClone.medHighRiskGroupDescr.value = (myPrescription.MDHighRiskGroup == null) ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : Utils.GetEscapedCharactersString(myPrescription.MDHighRiskGroup.Description);
				preValueClone.medHighRiskGroupId.value = myPrescription.MDHighRiskGroup == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.MDHighRiskGroup.ID.ToString();
				preValueClone.medName.value = myPrescription.MDMedicine.CommercialName + " " + myPrescription.MDMedicine.FormCode + " " + myPrescription.MDMedicine.Content + " " + myPrescription.MDMedicine.PackageForm;
				preValueClone.medPercentageParticipation.value = myPrescription.ParticipationPercentage == null || myPrescription.ParticipationPercentage == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.ParticipationPercentage;
				preValueClone.medQuantity.value = myPrescription.Quantity == null || myPrescription.Quantity == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.Quantity;
				preValueClone.medRateQuantityUnit.value = "d";
				// Duration is sent in days, so the unit is fixed to "d".
				preValueClone.medRateQuantityValue.value = myPrescription.DurationDays == null ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.DurationDays.value;
				// The residual quantity is sent equal to the prescribed quantity.
				preValueClone.medResidualQuantity.value = myPrescription.Quantity == null || myPrescription.Quantity == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.Quantity;

				preValueClone.medTreatmentProtocolLabel.value = myPrescription.ProtocolStepDescription == null || myPrescription.ProtocolStepDescription.Equals("") ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.ProtocolStepDescription;
				// The step id is sent empty when the description is null, the id is empty, or the
				// id is the PROCEDURE_PLAN marker.
				preValueClone.medTreatmentProtocolStepId.value = myPrescription.ProtocolStepDescription == null || myPrescription.ProtocolStepId.Equals("") ||
					myPrescription.ProtocolStepId.Equals(HL7_CUSTOM_SPECIAL_VALUES.PROCEDURE_PLAN.GetEnumDescription()) ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : myPrescription.ProtocolStepId;

				Value5 activeSubstanceValue = preValueClone.epsosPrimeActiveSubstances.value[0];
				preValueClone.epsosPrimeActiveSubstances.value.Clear();
				foreach (MDMedicineActiveSubstance medicineActiveSubstance in myPrescription.MDMedicine.MDMedicineActiveSubstances)
				{
					Value5 cloneValue = Value5.DeepClone<Value5>(activeSubstanceValue);

					cloneValue.epsosPrimeActiveSubstanceCode.value = medicineActiveSubstance.ActiveSubstance.Code;
					cloneValue.epsosPrimeActiveSubstanceName.value = medicineActiveSubstance.ActiveSubstance.Description;

					preValueClone.epsosPrimeActiveSubstances.value.Add(cloneValue);
				}

				Value7 icd10idValue = preValueClone.medIcd10s.value[0];
				preValueClone.medIcd10s.value.Clear();
				foreach (eDoctor.Entities.MyICD10 icd10 in myPrescription.ICD10Relations)
				{
					Value7 preMedIcd10sSetValueClone = Value7.DeepClone<Value7>(icd10idValue);

					preMedIcd10sSetValueClone.medIcd10Code.value = icd10.ModelICD10.Code;
					preMedIcd10sSetValueClone.medIcd10Label.value = icd10.Icd10CurrentLabel;

					preValueClone.medIcd10s.value.Add(preMedIcd10sSetValueClone);
				}

				Value8 exceptionInfoValue = preValueClone.medsExceptionsInfo.value[0];
				preValueClone.medsExceptionsInfo.value.Clear();

				// An override applies to a med when its LineNumber equals the med's barcode, and
				// every matching override is added. With null overrides, each med's exception list
				// stays empty. Cancelled is always sent as "0".
				if (overrides != null)
				{
					foreach (eDoctor.Entities.PrescriptionRuleOverride prescriptionRuleOverride in overrides)
					{
						if (prescriptionRuleOverride.LineNumber == myPrescription.MDMedicine.Barcode)
						{
							Value8 exceptionInfoValueClone = Value8.DeepClone<Value8>(exceptionInfoValue);

							exceptionInfoValueClone.medExceptionOverrideReasonId.value = prescriptionRuleOverride.WSPresOverrideReason.id;
							exceptionInfoValueClone.medExceptionDescription.value = prescriptionRuleOverride.Exception;
							exceptionInfoValueClone.medExceptionExceededDescription.value = prescriptionRuleOverride.Description;
							exceptionInfoValueClone.medExceptionJustification.value = prescriptionRuleOverride.Reason;
							exceptionInfoValueClone.medExceptionJustificationId.value = prescriptionRuleOverride.OverrideTypeID;
							exceptionInfoValueClone.medExceptionIsAccepted.value = prescriptionRuleOverride.IsChecked ? "1" : "0";
							exceptionInfoValueClone.medExceptionIsCanceled.value = "0";

							preValueClone.medsExceptionsInfo.value.Add(exceptionInfoValueClone);
						}
					}
				}

				jsPrescription.meds.value.Add(preValueClone);
			}

			// Without an active visit, the patient, insurance and visit fields keep the template's
			// values.
			if (ActiveVisit != null)
			{
				jsPrescription.patientInsuranceAgencyId_History.value = ActiveVisit.patientInsuranceAgencyId_History.value;
				jsPrescription.patientInsuranceAgencyName_History.value = ActiveVisit.patientInsuranceAgencyName_History.value;
				jsPrescription.patientInsuranceType_History.value = ActiveVisit.patientInsuranceType_History.value;
				jsPrescription.patientAMKA.value = ActiveVisit.patientAMKA.value;
				jsPrescription.visitBarcode.value = ActiveVisit.visitBarcode.value;
				jsPrescription.visitStartDateTime.value = ActiveVisit.visitStartDateTime.value;
				jsPrescription.patientAMA_History.value = ActiveVisit.patientAMA_History.value;
				jsPrescription.visitEndDateTime.value = ActiveVisit.visitEndDateTime.value;
			}

			if (strPatientMobile != null)
			{
				// The mobile must already carry its country code without "+", since "tel:+" is
				// prefixed as is.
				jsPrescription.patientTelephone.value = "tel:+" + strPatientMobile;
			}

			if (MyPrescription.PreComments != null && !(MyPrescription.PreComments == ""))
			{
				Value2 prescriptionMedicineReferenceNotesValue = Value2.DeepClone<Value2>(prescriptionMedicineReferenceValue);
				prescriptionMedicineReferenceNotesValue.itemID.value = "prescription_notes";
				prescriptionMedicineReferenceNotesValue.itemValue.value = MyPrescription.PreComments == null || MyPrescription.PreComments == "" ? JSON_OBJ_SPECIAL_VALUES.SPECIAL_EMPTY.GetEnumDescription() : MyPrescription.PreComments.ToString();
				jsPrescription.prescriptionReferences.value.Add(prescriptionMedicineReferenceNotesValue);
			}

			// Escaping runs last so every value set above passes through it. Callers use the
			// returned object.
			JSPrescription jsPrescriptionEscaped = JSEntitiesEscaper.GetEscapedCharactersJSPrescription(jsPrescription);

			return jsPrescriptionEscaped;
		}

		/// <summary>
		/// Returns the EOPYY flag of the first patient insurance whose ID matches the visit's
		/// insurance. It returns false when none match.
		/// </summary>
		private bool IsEopyyAccordingToActiveSocialInsurance(PatientInfo patientInfo, string visitInsuranceId)
		{
			foreach (SocialInsurance socialInsurance in patientInfo.SocialInsurances)
			{
				if (socialInsurance.ID == visitInsuranceId)
				{
					return socialInsurance.Eopyyy;
				}
			}

			return false;
		}

		/// <summary>
		/// With a null message nothing is set. Otherwise the doctor and the current prescribing
		/// unit are copied in.
		/// </summary>
		private void SetDoctorConnectionDataOnPrescription(JSPrescription jsPrescription)
		{
			if (jsPrescription == null)
			{
				return;
			}

			DoctorInfo doctorInfo = ConvertersFromModelToUIClass.getDoctor();

			jsPrescription.doctorId.value = doctorInfo.doctorID;
			jsPrescription.doctorAMKA.value = doctorInfo.amka;
			jsPrescription.doctorSpecialityDescription.value = doctorInfo.speciality;
			jsPrescription.doctorSpecialityId.value = doctorInfo.specialityId;
			jsPrescription.doctorETAA.value = doctorInfo.etaa;
			jsPrescription.prescribingUnitId.value = doctorInfo.currentPrescribingUnit.id;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string p)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(p));
			}
		}

		private void DeleteICD10_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// This assumes the hyperlink sits in a TextBlock directly inside a grid cell. Any
				// other layout throws here and shows the generic error.
				Telerik.Windows.Controls.GridView.GridViewCell cell = ((TextBlock)((Hyperlink)sender).Parent).Parent as GridViewCell;

				if (((Telerik.Windows.Controls.GridView.GridViewCellBase)cell).ParentRow.Item is eDoctor.Entities.MyICD10)
				{
					eDoctor.Entities.MyICD10 myICD10 = ((eDoctor.Entities.MyICD10)((Telerik.Windows.Controls.GridView.GridViewCellBase)cell).ParentRow.Item);
					RemoveICD10FromPrescription(myICD10);
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// The ICD-10 is removed from both prescription lists and from every medicine control's
		/// relations, so no med keeps a link to a removed diagnosis.
		/// </summary>
		private void RemoveICD10FromPrescription(eDoctor.Entities.MyICD10 myICD10)
		{
			MyPrescription.ICD10s.Remove(myICD10);
			MyPrescription.ICD10sForRelation.Remove(myICD10);
			RemoveICD10FromMedicineRelations(myICD10);

			this.ContainsICD10s = MyPrescription.ICD10s.Count > 0;
		}

		private void RemoveICD10FromMedicineRelations(eDoctor.Entities.MyICD10 myICD10)
		{
			try
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						((PrescMedicineUC)element).RemoveICD10FromRelations(myICD10);
					}
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Only medicine controls whose barcode matches a med in myMeds get the relation. A control
		/// matched by several entries of myMeds receives it once per entry.
		/// </summary>
		private void AddICD10InPrescriptionForMedsList(eDoctor.Entities.MyICD10 myICD10, List<MyPrescriptionMedicine> myMeds)
		{
			foreach (eDoctor.Entities.MyPrescriptionMedicine med in myMeds)
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						if (((PrescMedicineUC)element).Medicine.MDMedicine.Barcode == med.MDMedicine.Barcode)
						{
							((PrescMedicineUC)element).AddICD10InRelations(myICD10);
						}
					}
				}
			}

			MyPrescription.ICD10s.Add(myICD10);
			MyPrescription.ICD10sForRelation.Add(myICD10);

			this.ContainsICD10s = MyPrescription.ICD10s.Count > 0;

			this.UpdateMedicinesICD10Text();
		}

		/// <summary>
		/// This adds the diagnosis to the prescription only and links it to no medicine.
		/// </summary>
		private void AddICD10InPrescription(eDoctor.Entities.MyICD10 myICD10)
		{
			MyPrescription.ICD10s.Add(myICD10);
			MyPrescription.ICD10sForRelation.Add(myICD10);

			this.ContainsICD10s = MyPrescription.ICD10s.Count > 0;

			this.UpdateMedicinesICD10Text();
		}

		public void UpdateMedicinesICD10Text()
		{
			try
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						((PrescMedicineUC)element).UpdateICD10RelationsText();
					}
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void AddICD10InMedicineRelations(eDoctor.Entities.MyICD10 myICD10)
		{
			try
			{
				foreach (UIElement element in pnlMedicines.Children)
				{
					if (element is PrescMedicineUC)
					{
						((PrescMedicineUC)element).AddICD10InRelations(myICD10);
					}
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Setup runs only when no data context exists, that is on first load or after an unload. A
		/// later load with initial data already loaded just recreates the context.
		/// </summary>
		private void LoadPage()
		{
			try
			{
				if (_context == null)
				{
					_context = ServiceLocator.Current.GetInstance<IDataContext>();

					if (_bInitialDataLoaded)
					{
						return;
					}

					InitializeControlsWithData();

					if (ManageMode == PrescriptionManageMode.EDIT)
					{
						InitializePrescriptionForEdit();
					}
					else if (ManageMode == PrescriptionManageMode.COPY)
					{
						InitializePrescriptionForCopy();
					}

					// Automations are switched on only after the edit or copy data has been filled
					// in.
					MyPrescription.bAutomationsOn = true;

					// This repeats the opinion search when a search term is already present.
					if (rbOpinionAMKA.IsChecked == true || rbOpinionBarcode.IsChecked == true)
					{
						if (!String.IsNullOrEmpty(txtMedOpinionSearchField.Text))
						{
							SearchGnomateusi(null, null);
						}
					}
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void OnPageLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				LoadPage();
			}
			catch (Exception exception)
			{
				// A copy failure warns and asks the host to close this screen. It passes the AMKA
				// of the prescription being copied.
				if (exception is CopyPrescriptionException)
				{
					MessageBox.Show(exception.Message, "Προειδοποίηση", MessageBoxButton.OK, MessageBoxImage.Warning);

					// Initiate self destruct
					if (SelfDestructRequested != null)
					{
						SelfDestructRequested(this, new PatientShowEventArgs(_jsPrescriptionForEditOrCopy.patientAMKA.value));
					}
				}
				else
				{
					ExceptionPolicy.HandleException(exception, "UIPolicy");

					MessageBox.Show("Συνέβη κάποιο σφάλμα.", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// The context is disposed and nulled here, so the next Loaded event creates a new one in
		/// LoadPage.
		/// </summary>
		private void OnPageUnLoaded(object sender, RoutedEventArgs e)
		{
			if (_context != null)
			{
				((EDoctorContext)_context).Connection.Dispose();
				((IDisposable)_context).Dispose();
				_context = null;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		/// <summary>
		/// A status label containing "ΠΡΟΣΩΡΙΝΑ" is reported as provisional, with only the message
		/// and no popularity update. Otherwise popularity is increased and the patient's no-paper
		/// consent is passed along when it is known. When the consent is unknown it is reported as
		/// false with no consent object.
		/// </summary>
		public void PrescriptionSaved(JSPrescription jsPrescription)
		{
			if (jsPrescription == null)
			{
				return;
			}

			try
			{
				if (jsPrescription.preStatusLabel.value.Contains("ΠΡΟΣΩΡΙΝΑ"))
				{
					(this.PrescriptionCreated)(this, new PrescriptionEventArgs(jsPrescription));
				}					
				else
				{
					IncreasePopularityByCurrentPre();

					if (PatientInfo.ConsentForNoPaperPre != null)
					{
						global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription getPatientConsentForNoPaperPrescription = new global::Model.DoctorApi.GeneratedClassFromXSD.GetPatientConsentForNoPaperPrescription.GetPatientConsentForNoPaperPrescription();

						getPatientConsentForNoPaperPrescription.Consent = PatientInfo.ConsentForNoPaperPre.Value ? "1" : "0";

						PrescriptionCreated(this, new PrescriptionEventArgs(jsPrescription, PatientInfo.ConsentForNoPaperPre.Value, getPatientConsentForNoPaperPrescription));
					}
					else
					{
						PrescriptionCreated(this, new PrescriptionEventArgs(jsPrescription, false, null));
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The limits are stored first, so they are kept even if the insurance check below throws.
		/// An insurance with NoInnMandatory disables commercial-name prescribing whatever the
		/// doctor's limits allow.
		/// </summary>
		public void SetDoctorLimits(global::Model.DoctorApi.GeneratedClassFromXSD.SearchUserUnitLimits.SearchUserUnitLimits limits)
		{
			try
			{
				UserUnitLimits = limits;

				if(PatientInfo.CurrentSocialInsurance.NoInnMandatory)
				{
					PrescriptionWithCommercialNameDisabled = true;
				}
				else
				{
					PrescriptionWithCommercialNameDisabled = !limits.canPrescribeWithCommercialName;
				}
			}
			catch (Exception E)
			{
				ExceptionPolicy.HandleException(E, "UIPolicy");

				MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
