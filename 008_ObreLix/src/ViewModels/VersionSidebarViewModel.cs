/*
 * Keeps the sidebar list of versions. ItemsVersionViewModels holds the items, and Items is the
 * default view over them, sorted by DateCreated descending. Adding a version wraps it in an item,
 * wires the item's remove and select callbacks back here, and selects it. Selecting clears the
 * flags on all items and marks the chosen one current. Only the latest version, when more than one
 * exists, shows a delete button. OnVersionActivated then reports the version. Removal asks
 * IVersionService to drop the version, then selects the item matching the service's active
 * version.
 */
using QualeZo.Models;
using ObreLix.Interfaces;
using ObreLix.Models;
using ObreLix.Services.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace ObreLix.ViewModels
{
    public class VersionSidebarViewModel : ObservableObject
    {
        private readonly IVersionService versionService;

        private readonly ILogger logger;
        /// <summary>
        /// Invoked after each completed selection with the selected version.
        /// </summary>
        public Action<PRIBEVIOVersion>? OnVersionActivated { get; set; }

        public ICollectionView Items { get; set; }

        /// <summary>
        /// Contains the unmodified version of the versions that need to be rendered in the window. The actual displayed items are stored in Items property
        /// </summary>
        public ObservableCollection<VersionSidebarItemViewModel> ItemsVersionViewModels { get; set; }

        public System.Windows.Input.ICommand? OpenNewVersionWindow { get; set; }

        public VersionSidebarViewModel(IVersionService versionService, ILogger logger)
        {
            this.versionService = versionService;
            this.logger = logger;
            this.ItemsVersionViewModels = new ObservableCollection<VersionSidebarItemViewModel>();
            this.Items = CollectionViewSource.GetDefaultView(ItemsVersionViewModels);
            // The property name must match VersionSidebarItemViewModel.DateCreated.
            Items.SortDescriptions.Add(new SortDescription("DateCreated", ListSortDirection.Descending));
        }

        public void AddVersion(PRIBEVIOVersion? version)
        {
            if(version == null)
            {
                throw new NullReferenceException(nameof(version));
            }

            var itemVM = new VersionSidebarItemViewModel(version);
            itemVM.OnVersionRemoved = RemoveVersion;
            itemVM.OnVersionSelected = SelectVersion;
            this.ItemsVersionViewModels.Add(itemVM);
            // A newly added version always becomes the selected one.
            SelectVersion(itemVM);
        }

        public void RemoveVersion(VersionSidebarItemViewModel? version)
        {
            try
            {
                if (version == null)
                {
                    throw new NullReferenceException(nameof(version));
                }
                this.versionService.RemoveVersion(version.PribevioVersion);
                // Looked up after the service removal, so it finds the item for the version the
                // service now reports as active. If none matches, SelectVersion receives null, and
                // the exception is logged by both methods.
                var previousVersion = ItemsVersionViewModels.FirstOrDefault(k => k.PribevioVersion == this.versionService.GetActiveVersion());
                this.ItemsVersionViewModels.Remove(version);
                SelectVersion(previousVersion);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $RemoveVersion", ex));
            }
        }

        public void SelectVersion(VersionSidebarItemViewModel? version)
        {
            try
            {
                if (version == null)
                {
                    throw new NullReferenceException(nameof(version));
                }

                // Flags are cleared on every item, so at most one item is current.
                foreach (var item in this.ItemsVersionViewModels)
                {
                    item.IsCurrent = false;
                    item.IsLatest = false;
                    item.ShowDeleteButton = false;
                }
                version.IsCurrent = true;
                version.IsLatest = (version.PribevioVersion == this.versionService.GetLatestVersion());
                // With three versions and the latest selected, the delete button shows; with a
                // single version it stays hidden.
                version.ShowDeleteButton = version.IsLatest && ItemsVersionViewModels.Count > 1;

                this.OnVersionActivated?.Invoke(version.PribevioVersion);
            }
            catch (Exception ex)
            {
                logger?.Log(new LogEntry(LoggingEventType.Error, "Error occurred during execution of $SelectVersion", ex));
                // Rethrown after logging, so AddVersion's caller sees the failure; RemoveVersion
                // catches it and logs it again.
                throw;
            }
        }

        /// <summary>
        /// Updates the count shown on the current item; nothing happens when no item is current.
        /// </summary>
        public void UpdateCurrentVersionFindings(int newCount)
        {
            var activeVM = ItemsVersionViewModels.FirstOrDefault(l => l.IsCurrent);        
            if(activeVM != null)
            {
                activeVM.FindingsCount = newCount;
            }
        }
    }


}
