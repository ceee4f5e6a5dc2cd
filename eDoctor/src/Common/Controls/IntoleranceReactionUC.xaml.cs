/*
 * A user control for one intolerance reaction entry. It is built with a selected allergy type and
 * a reaction list, and binds to itself. Its filter handler lets through only the reactions of that
 * type. The reaction being edited is held in AllergyReactionItem and returned by
 * GetAllergyReactionItem. The delete button raises IntoleranceReactionDeleted so the owner can
 * remove the control.
 */
using Microsoft.Practices.EnterpriseLibrary.ExceptionHandling;
using Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesReactions;
using Model.DoctorApi.GeneratedClassFromXSD.SearchAllergiesTypes;
using eDoctor.Entities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace eDoctor.Common.Controls
{
    /// <summary>
    /// Interaction logic for IntoleranceReactionUC.xaml
    /// </summary>
    public partial class IntoleranceReactionUC : UserControl
    {
        #region Events
        public event EventHandler IntoleranceReactionDeleted;
        #endregion Events

        #region Public Properties
        private ListItem _MDAllergyTypeSelected;
        public ListItem MDAllergyTypeSelected
        {
            get { return _MDAllergyTypeSelected; }
            set { _MDAllergyTypeSelected = value; }
        }
        private IList<PageItem> _MDAllergyReactions;
        public IList<PageItem> MDAllergyReactions
        {
            get { return _MDAllergyReactions; }
            set { _MDAllergyReactions = value; }
        }
        #endregion Public Properties
        public IntoleranceReactionUC(ListItem MDAllergyTypeSelected, IList<PageItem> MDAllergyReactions)
        {
            InitializeComponent();
            // Makes XAML bindings resolve against this control's own properties.
            this.DataContext = this;
            this.MDAllergyTypeSelected = MDAllergyTypeSelected;
            this.MDAllergyReactions = MDAllergyReactions;
        }

        private void CollectionViewSourceMDAllergyReactions_Filter(object sender, FilterEventArgs e)
        {
            try
            {
                if (e.Item is PageItem)
                {
                    // With no type selected, Accepted is left at its default of true, so every
                    // reaction passes.
                    if (this.MDAllergyTypeSelected == null)
                        return;
                    PageItem PageItem = (PageItem)e.Item;
                    // An item is accepted only when its allergyType equals the selected item's
                    // value; any other type is hidden.
                    if (PageItem.allergyType == this.MDAllergyTypeSelected.value)
                    { e.Accepted = true; }
                    else
                    { e.Accepted = false; }

                }
            }
            catch (Exception ex)
            {
                // After the "UIPolicy" exception policy handles the error, an error message box is
                // shown and Accepted is left unchanged.
                ExceptionPolicy.HandleException(ex, "UIPolicy");
                MessageBox.Show("Συνέβη κάποιο σφάλμα", "Σφάλμα", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Starts as a new instance, so GetAllergyReactionItem returns a usable object unless the
        /// setter assigns null.
        /// </summary>
        private AllergyReactionItem _AllergyReactionItem = new AllergyReactionItem();
        public AllergyReactionItem AllergyReactionItem
        {
            get { return _AllergyReactionItem; }
            set { _AllergyReactionItem = value; }
        }

        public AllergyReactionItem GetAllergyReactionItem()
        {
            return AllergyReactionItem;
        }

        private void DeleteReaction_Click(object sender, RoutedEventArgs e)
        {
            // Null when no one subscribes. Handlers receive null EventArgs, so they must not read
            // it.
            if (IntoleranceReactionDeleted != null)
                IntoleranceReactionDeleted(this, null);

        }
    }
}
