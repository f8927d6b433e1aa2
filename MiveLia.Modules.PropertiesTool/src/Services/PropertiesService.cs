/*
 * Serves the properties tool. It tracks the selected object and makes the Properties tab blink,
 * and optionally open and dock, when the selection changes. It also holds the editor collections
 * that modules register, and it owns the lockable property groups, keyed by the group name from
 * ShowLockablePropertyColumnAttribute. Locked values are loaded from user settings in the
 * constructor, which can create groups before any host registers. A background timer writes them
 * back every two seconds whenever any group reports changes. Lock and unlock requests for unknown
 * group keys are ignored.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.PropertiesTool.Properties;
using MiveLia.Modules.PropertiesTool.ViewModels;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using Prism.Mvvm;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MiveLia.Modules.PropertiesTool.Services
{
    class PropertiesService : BindableBase, IPropertiesService
    {
        private readonly IDocumentService _documentService;
        private IPreferencesService _preferencesService;
        private object? _selectedObject;
        /// <summary>
        /// Single-shot use: its Tick ends the blink after one second and stops the timer.
        /// </summary>
        private readonly DispatcherTimer _tabFlashTimer;
        private readonly PropertiesBrowserViewModel _tab;
        private readonly Dictionary<string, LockablePropertyGroup> _lockableGroups;
        private readonly DispatcherTimer _saveLockedValuesTimer;

        private readonly PropertyEditorCollection _propertyEditors;
        private readonly CategoryEditorCollection _categoryEditors;

        public object? SelectedObject
        {
            get => _selectedObject;
            // Prism's SetProperty calls OnSelectedObjectChanged only when the new value differs
            // from the old one.
            set => SetProperty(ref _selectedObject, value, OnSelectedObjectChanged);
        }

        /// <summary>
        /// False only for a selection implementing IHasPropertyGridHeader with ShowHeaderOnly set;
        /// a null selection gives true.
        /// </summary>
        public bool ShowProperties => !(SelectedObject is IHasPropertyGridHeader { ShowHeaderOnly: true });

        public PropertiesService(IDocumentService documentService, IPreferencesService preferencesService)
        {
            _documentService = documentService;
            _preferencesService = preferencesService;
            _tab = documentService.GetOrCreateTool<PropertiesBrowserViewModel>();
            _tabFlashTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _tabFlashTimer.Tick += (_, _) =>
            {
                _tab.TabFlashMode = TabFlashMode.None;
                _tabFlashTimer.Stop();
            };

            _lockableGroups = new();
            // Loading does not set HasChanges, so the save timer does not rewrite what was just
            // loaded.
            LoadLockedValues();

            // Periodically save until we shut down. 
            _saveLockedValuesTimer = new DispatcherTimer(DispatcherPriority.Background);
            _saveLockedValuesTimer.Interval = TimeSpan.FromSeconds(2);
            // Runs on the dispatcher at background priority; each tick returns early unless a
            // group has changes.
            _saveLockedValuesTimer.Tick += (_, _) => SaveLockedValues();
            _saveLockedValuesTimer.Start();


            _propertyEditors = new PropertyEditorCollection();
            _categoryEditors = new CategoryEditorCollection();
        }

        private void OnSelectedObjectChanged()
        {
            if (SelectedObject is null)
            {
                // Clearing the selection ends the blink at once.
                _tab.TabFlashMode = TabFlashMode.None;
            }
            else if (Settings.Default.FlashTabWhenUpdated)
            {
                _tab.TabFlashMode = TabFlashMode.Blink;
                _tabFlashTimer.Start();

                if (_preferencesService.ForceActivateToolWindows)
                {
                    _tab.IsOpen = true;

                    // When a document is active, it is set active again after the tab is
                    // activated, so it ends up marked active too.
                    if (_documentService.ActiveDocument?.IsActive == true)
                    {
                        _tab.IsActive = true;
                        _tab.State = ToolState.Docked;
                        _documentService.ActiveDocument.IsActive = true;
                    }
                    else
                    {
                        _tab.IsActive = true;
                        _tab.State = ToolState.Docked;
                    }
                }
            }

            // ShowProperties is derived from SelectedObject, so its change is raised explicitly.
            RaisePropertyChanged(nameof(ShowProperties));
        }

        /// <summary>
        /// Registers object to participate in locking and value synchronization,
        /// object must have an ShowLockablePropertyColumnAttribute attached with unique Guid as argument. To remove registration
        /// use <see cref="UnregisterLockHost(object)"/>
        /// </summary>
        /// <param name="obj"></param>
        public void RegisterLockHost(object obj)
        {
            // A missing or whitespace group name throws ArgumentException.
            var key = ShowLockablePropertyColumnAttribute.GetGroupName(obj);
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException($"Given object must have attribute {nameof(ShowLockablePropertyColumnAttribute)} attached");
            }

            LockablePropertyGroup? group;
            // The group may already exist from loaded settings; AddTarget then writes those stored
            // values onto the new object.
            if (!_lockableGroups.TryGetValue(key, out group))
            {
                group = new LockablePropertyGroup(this);
                _lockableGroups.Add(key, group);
            }

            group.AddTarget(obj);
        }

        public bool UnregisterLockHost(object obj)
        {
            var key = ShowLockablePropertyColumnAttribute.GetGroupName(obj);
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException($"Given object must have attribute {nameof(ShowLockablePropertyColumnAttribute)} attached");
            }

            if (_lockableGroups.TryGetValue(key, out var group))
            {
                // The group stays in the dictionary even when it is emptied, so its locked values
                // are still saved.
                return group.RemoveTarget(obj);
            }

            return false;
        }

        public void LockProperty(string key, string propertyName, object? value)
        {
            if (key is null || propertyName is null)
            {
                return;
            }

            // Groups are never created here, so a key with no registered or loaded group is
            // silently ignored.
            if (_lockableGroups.TryGetValue(key, out var group))
            {
                group.Lock(propertyName, value);
            }
        }

        public void UnlockProperty(string key, string propertyName)
        {
            if (key is null || propertyName is null)
            {
                return;
            }

            if (_lockableGroups.TryGetValue(key, out var group))
            {
                group.Unlock(propertyName);
            }
        }

        public void RegisterPropertyEditors(IEnumerable<PropertyEditor> propertyEditors)
        {
            _propertyEditors.AddRange(propertyEditors);
        }

        public void RegisterPropertyCategories(IEnumerable<CategoryEditor> propertyCategories)
        {
            _categoryEditors.AddRange(propertyCategories);
        }

        public PropertyEditorCollection PropertyEditors => _propertyEditors;

        public CategoryEditorCollection CategoryEditors => _categoryEditors;

        private void SaveLockedValues()
        {
            // Don't save if there are no changes since last save.
            if (!_lockableGroups.Values.Any(x => x.HasChanges))
            {
                return;
            }

            string? serialized;

            // no changes since last save
            foreach (var group in _lockableGroups.Values)
            {
                // All flags are cleared because the full set of groups is rewritten below, not
                // just the changed ones.
                group.HasChanges = false;
            }

            // Takes a snapshot of every group's locked values; the setting always holds the
            // complete set.
            PersistedPropertyList values = new PersistedPropertyList(_lockableGroups);
            serialized = values.SerializeToString();

            // Write to storage
            Settings.Default.LockedPropertyValues = serialized;
        }

        private void LoadLockedValues()
        {
            var str = Settings.Default.LockedPropertyValues;
            if (string.IsNullOrWhiteSpace(str))
            {
                return;
            }

            try
            {
                foreach (var item in PersistedPropertyList.Deserialize(str))
                {
                    // A group missing from the dictionary is created from the stored name, so
                    // values wait for hosts that register later.
                    if (!_lockableGroups.TryGetValue(item.Group, out var group))
                    {
                        group = new LockablePropertyGroup(this);
                        _lockableGroups.Add(item.Group, group);
                    }

                    // Stored directly without marking HasChanges.
                    group.LockedValues[item.Property] = LockablePropertyGroup.Clone(item.Value);
                }
            }
            catch (Exception)
            {
                // Any failure discards the stored text so it is not parsed again; records read
                // before the failure stay loaded.
                Settings.Default.LockedPropertyValues = null;
            }
        }
    }
}
