/*
 * Holds the tree of application options shown as pickers and reads the user's choices back out of
 * it. Until InitializePickers runs, the list is empty, so validation passes and no ids come back.
 * Validation and id collection both walk the tree recursively through each option's
 * ChildrenForSelection and use SelectedIndex to decide what counts as chosen.
 */
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.ViewModels
{
    public class ApplicationOptionsViewModel : MvxViewModel
    {
        private readonly IApplicationOptionsRepository applicationOptionsRepository;
        private IList<ApplicationOption> applicationOptions;
        
        public IList<ApplicationOption> ApplicationOptions
        {
            get => applicationOptions;
            set => SetProperty(ref applicationOptions, value);
        }

        public ApplicationOptionsViewModel(IApplicationOptionsRepository applicationOptionsRepository)
        {
            this.applicationOptionsRepository = applicationOptionsRepository;
            // Starts as an empty array rather than null, so the LINQ walks in the getters work
            // before InitializePickers has loaded anything.
            applicationOptions = Array.Empty<ApplicationOption>();
        }

        public async Task InitializePickers()
        {
            // Fetches from the source only when the repository is empty, then binds whatever the
            // repository has stored.
            await applicationOptionsRepository.RefreshIfEmpty();
            ApplicationOptions = applicationOptionsRepository.GetStored();
        }

        public int[] GetSelectedOptions()
        {
            return GetSelectedOptionIds(applicationOptions);
        }

        public string[] GetEmptyRequiredFields()
        {
            return GetMissingOptionNames(applicationOptions);
        }

        public bool IsValid(bool isApplicationOptionsVisible)
        {
            if (!isApplicationOptionsVisible)
            {
                return true;
            }

            // The form is valid only when the recursive walk finds no option without a selection.
            return !(GetEmptyRequiredFields().Any());
        }

        public bool HasCorrectTechnology(Product product)
        {
            // A null product gives a null technology, which matches no case and falls through to
            // false.
            switch (product?.Technology)
            {
                case ProductTechnology.MarkingLaser:
                case ProductTechnology.CO2Laser:
                case ProductTechnology.DoubleCO2Laser:
                case ProductTechnology.LongPulsedLaser:
                case ProductTechnology.NdYagLaser:
                case ProductTechnology.ShortPulsedLaser:
                    return true;
            }

            return false;
        }

        private static string[] GetMissingOptionNames(ICollection<ApplicationOption> options)
        {
            var missingFields = options.Where(o => !o.SelectedIndex.HasValue).Select(o => o.Name).ToArray();
            // Descends only into options that have a selection, so children of an unselected
            // option are not reported. For example, A unselected and B selected with an unselected
            // child C gives ["A", "C"].
            var missingChildFields = options.Where(o => o.SelectedIndex.HasValue && o.ChildrenForSelection != null).SelectMany(o => GetMissingOptionNames(o.ChildrenForSelection)).ToArray();
            return missingFields.Concat(missingChildFields).ToArray();
        }

        private static int[] GetSelectedOptionIds(ICollection<ApplicationOption> options)
        {
            // Takes the entry of Children at SelectedIndex and keeps its Id if it has one. Unlike
            // the missing-names walk, the recursion below visits ChildrenForSelection whether or
            // not the parent is selected.
            var selectedIds = options.Where(o => o.SelectedIndex.HasValue && o.Children != null).Select(o => o.Children[o.SelectedIndex.Value]).Where(o => o.Id.HasValue).Select(o => o.Id.Value).ToArray();
            var selectedChildIds = options.Where(o => o.ChildrenForSelection != null).SelectMany(o => GetSelectedOptionIds(o.ChildrenForSelection)).ToArray();
            return selectedIds.Concat(selectedChildIds).ToArray();
        }
    }
}
